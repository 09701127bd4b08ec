/*
 * Reports whether the first decimal is greater than or equal to the second, so 1.0 and 1.00
 * compare equal.
 */
namespace CoreLib {
	internal sealed class FileHelper {
		internal static bool NavigateCondition(decimal captionInstance, decimal uriPosition) {
			return captionInstance >= uriPosition;
		}
	}
}
