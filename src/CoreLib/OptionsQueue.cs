/*
 * Casts an object to GeneralSettingsChangedHandler, throwing InvalidCastException when it has
 * another type.
 */
using Seldevel.Settings;

namespace CoreLib {
	internal sealed class OptionsQueue {
		internal static GeneralSettingsChangedHandler NavigateCondition(object captionInstance) {
			return (GeneralSettingsChangedHandler)captionInstance;
		}
	}
}
