namespace CoreLib
{
    internal sealed class DomainResolver
    {
        internal static MagHubShared.Messaging.Messages.SentinelMessages.SampleSetMessageData[] NavigateCondition(int captionInstance)
        {

            // Slots start null; a negative count throws OverflowException; zero gives an empty
            // array.
            return new MagHubShared.Messaging.Messages.SentinelMessages.SampleSetMessageData[captionInstance];
        }
    }
}
