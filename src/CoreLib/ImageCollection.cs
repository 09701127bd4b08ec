/*
 * Converts an object with as to ProgressInfo, giving null when the type differs.
 */
using Seldevel.Model;

namespace CoreLib {
	internal sealed class ImageCollection {
		internal static ProgressInfo NavigateCondition(object captionInstance) {
			return captionInstance as ProgressInfo;
		}
	}
}
