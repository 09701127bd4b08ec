namespace CoreLib
{
    internal sealed class CommandStream
    {
        /// <summary>
        /// Throws unless the delegate is exactly Action of BetaEndedMessage; null passes.
        /// </summary>
        internal static System.Action<MagHubShared.Messaging.Messages.HubMessages.BetaEndedMessage> NavigateCondition(object captionInstance)
        {

            return (System.Action<MagHubShared.Messaging.Messages.HubMessages.BetaEndedMessage>)captionInstance;
        }
    }
}
