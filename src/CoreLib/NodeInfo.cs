/*
 * Returns a HostMessageData array's length as nuint; a null array throws NullReferenceException.
 */
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib {
	internal sealed class NodeInfo {
		internal static nuint NavigateCondition(HostMessageData[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}
