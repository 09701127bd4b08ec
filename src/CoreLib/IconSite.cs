/*
 * Returns the length of a UnicastIPAddressInformation array as nuint; a null array throws
 * NullReferenceException.
 */
using System.Net.NetworkInformation;

namespace CoreLib {
	internal sealed class IconSite {
		internal static nuint NavigateCondition(UnicastIPAddressInformation[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}
