/*
 * Converts an object with as to HostMessageData, giving null when the object has another type.
 */
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib {
	internal sealed class FunctionType {
		internal static HostMessageData NavigateCondition(object captionInstance) {
			return captionInstance as HostMessageData;
		}
	}
}
