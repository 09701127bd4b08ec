/*
 * Returns a RouteMessageData array's length as nuint; a null array throws NullReferenceException.
 */
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib {
	internal sealed class EditorList {
		internal static nuint NavigateCondition(RouteMessageData[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}
