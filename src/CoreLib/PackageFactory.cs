/*
 * Returns an IRouteHostStat array's length as nuint; a null array throws NullReferenceException.
 */
using Seldevel.Model;

namespace CoreLib {
	internal sealed class PackageFactory {
		internal static nuint NavigateCondition(IRouteHostStat[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}
