/*
 * Returns an ExceptionBundle array's length as nuint; a null array throws NullReferenceException.
 */
using Seldevel.ExceptionManagement;

namespace CoreLib {
	internal sealed class MenuItemCollection {
		internal static nuint NavigateCondition(ExceptionBundle[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}
