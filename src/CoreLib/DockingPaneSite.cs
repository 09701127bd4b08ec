using MagHubShared.Messaging.Messages.SentinelMessages;

namespace CoreLib
{
    internal sealed class DockingPaneSite
    {
        internal static ExceptionBundleMessageData NavigateCondition(object captionInstance)
        {

            // Returns null when the object is not an ExceptionBundleMessageData instance.
            return captionInstance as ExceptionBundleMessageData;
        }
    }
}
