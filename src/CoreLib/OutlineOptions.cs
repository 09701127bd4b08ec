/*
 * Returns an LndDeviceData array's length as nuint; a null array throws NullReferenceException.
 */
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib {
	internal sealed class OutlineOptions {
		internal static nuint NavigateCondition(LndDeviceData[] captionInstance) {
			return (nuint)captionInstance.Length;
		}
	}
}
