/*
 * Widens a short to decimal, and every short value converts exactly.
 */
namespace CoreLib {
	internal sealed class DriveManager {
		internal static decimal NavigateCondition(short captionInstance) {
			return captionInstance;
		}
	}
}
