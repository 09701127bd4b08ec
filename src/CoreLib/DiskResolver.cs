namespace CoreLib
{
    internal sealed class DiskResolver
    {
        internal static System.Action<MagHubShared.Messaging.Messages.SentinelMessages.LndDataMessage> NavigateCondition(object captionInstance)
        {

            // Delegate types must match exactly, or the cast throws InvalidCastException; null
            // passes.
            return (System.Action<MagHubShared.Messaging.Messages.SentinelMessages.LndDataMessage>)captionInstance;
        }
    }
}
