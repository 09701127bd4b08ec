/*
 * Casts an object to ClientSentinelInfo, throwing InvalidCastException on a type mismatch.
 */
using Seldevel.Controller;

namespace CoreLib {
	internal sealed class OptionsSet {
		internal static ClientSentinelInfo NavigateCondition(object captionInstance) {
			return (ClientSentinelInfo)captionInstance;
		}
	}
}
