/*
 * Clears the caller's nullable bool through ref, so it no longer holds a value.
 */
namespace CoreLib {
	internal sealed class NetworkSet {
		internal static void NavigateCondition(ref bool? captionInstance) {
			captionInstance = null;
		}
	}
}
