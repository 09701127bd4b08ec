/*
 * Reports whether the first TimeSpan is no longer than the second, comparing tick counts.
 */
namespace CoreLib {
	internal sealed class PackageDesigner {
		internal static bool NavigateCondition(System.TimeSpan captionInstance, System.TimeSpan uriPosition) {
			return captionInstance <= uriPosition;
		}
	}
}
