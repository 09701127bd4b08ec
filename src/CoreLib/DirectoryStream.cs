namespace CoreLib
{
    internal sealed class DirectoryStream
    {
        /// <summary>
        /// Delegate types must match exactly; any other signature makes the cast throw
        /// InvalidCastException.
        /// </summary>
        internal static System.Action<MagHubShared.Messaging.Messages.HubMessages.UpdateClientVersionMessage> NavigateCondition(object captionInstance)
        {

            return (System.Action<MagHubShared.Messaging.Messages.HubMessages.UpdateClientVersionMessage>)captionInstance;
        }
    }
}
