/*
 * Converts an object with as to SetSettingsMessage, giving null when the object has any other
 * type.
 */
using MagHubShared.Messaging.Messages.MagnetoMessages;

namespace CoreLib {
	internal sealed class NodeDictionary {
		internal static SetSettingsMessage NavigateCondition(object captionInstance) {
			return captionInstance as SetSettingsMessage;
		}
	}
}
