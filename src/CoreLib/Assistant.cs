namespace CoreLib
{
    internal sealed class Assistant
    {
        /// <summary>
        /// Resets the awaiter in place so it no longer holds a task.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<SsdpRadar.SsdpDevice> captionInstance)
        {

            captionInstance = default;
        }
    }
}
