/*
 * Allocates an ExceptionBundleMessageData array of the given length with every slot null; a
 * negative length throws OverflowException.
 */
using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib {
	internal sealed class OutlineSite {
		internal static ExceptionBundleMessageData[] NavigateCondition(int captionInstance) {
			return new ExceptionBundleMessageData[captionInstance];
		}
	}
}
