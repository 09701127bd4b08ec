/*
 * Clears the caller's nullable double through ref, so HasValue becomes false.
 */
namespace CoreLib {
	internal sealed class DriveQueue {
		internal static void NavigateCondition(ref double? captionInstance) {
			captionInstance = null;
		}
	}
}
