/*
 * Casts an object to RemoteLicense, throwing InvalidCastException on a type mismatch.
 */
using Seldevel.Licensing;

namespace CoreLib {
	internal sealed class OutlineTable {
		internal static RemoteLicense NavigateCondition(object captionInstance) {
			return (RemoteLicense)captionInstance;
		}
	}
}
