/*
 * Clears the caller's nullable int through ref, so HasValue becomes false.
 */
namespace CoreLib {
	internal sealed class NetworkContext {
		internal static void NavigateCondition(ref int? captionInstance) {
			captionInstance = null;
		}
	}
}
