namespace CoreLib
{
    internal sealed class ContextEventArgs
    {
        /// <summary>
        /// A null array throws NullReferenceException; an empty array returns 0.
        /// </summary>
        internal static nuint NavigateCondition(MagHubShared.Messaging.Messages.SentinelMessages.SampleSetMessageData[] captionInstance)
        {

            return (nuint)captionInstance.Length;
        }
    }
}
