namespace CoreLib
{
    internal sealed class CommandSet
    {
        /// <summary>
        /// A null array throws NullReferenceException; an empty array returns 0.
        /// </summary>
        internal static nuint NavigateCondition(MagHubShared.Messaging.Messages.SentinelMessages.CommentMessageData[] captionInstance)
        {

            return (nuint)captionInstance.Length;
        }
    }
}
