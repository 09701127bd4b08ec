namespace CoreLib
{
    internal sealed class ControlSerializer
    {
        /// <summary>
        /// Resets the awaiter in place so it no longer holds a task.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<MagHubShared.Messaging.Messages.SentinelMessages.LndRequestAcceptedMessage> captionInstance)
        {

            captionInstance = default;
        }
    }
}
