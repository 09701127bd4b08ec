/*
 * Reports whether the first decimal is strictly less than the second.
 */
namespace CoreLib {
	internal sealed class FileSettings {
		internal static bool NavigateCondition(decimal captionInstance, decimal uriPosition) {
			return captionInstance < uriPosition;
		}
	}
}
