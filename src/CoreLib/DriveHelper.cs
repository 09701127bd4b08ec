/*
 * Converts an object with as to CommentMessageData, giving null instead of throwing on a mismatch.
 */
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib {
	internal sealed class DriveHelper {
		internal static CommentMessageData NavigateCondition(object captionInstance) {
			return captionInstance as CommentMessageData;
		}
	}
}
