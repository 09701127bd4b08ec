namespace CoreLib
{
    internal sealed class AssistantProvider
    {
        /// <summary>
        /// Overwrites the referenced awaiter with default, so it holds no task.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<ConnectionTable> captionInstance)
        {

            captionInstance = default;
        }
    }
}
