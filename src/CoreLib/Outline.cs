/*
 * Converts an object with as to SettingsBase, giving null when the type differs.
 */
using Seldevel.Settings;

namespace CoreLib {
	internal sealed class Outline {
		internal static SettingsBase NavigateCondition(object captionInstance) {
			return captionInstance as SettingsBase;
		}
	}
}
