/*
 * Converts an object with as to MetaSettings, giving null when the type differs.
 */
using MetaUI;

namespace CoreLib {
	internal sealed class PathConverter {
		internal static MetaSettings NavigateCondition(object captionInstance) {
			return captionInstance as MetaSettings;
		}
	}
}
