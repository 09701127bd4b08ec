namespace CoreLib
{
    internal sealed class ContextScope
    {
        /// <summary>
        /// Elements start null; a negative length throws OverflowException; zero gives empty.
        /// </summary>
        internal static MagHubShared.Messaging.Messages.SentinelMessages.HostMessageData[] NavigateCondition(int captionInstance)
        {

            return new MagHubShared.Messaging.Messages.SentinelMessages.HostMessageData[captionInstance];
        }
    }
}
