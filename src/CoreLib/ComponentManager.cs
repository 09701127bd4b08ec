namespace CoreLib
{
    internal sealed class ComponentManager
    {
        /// <summary>
        /// Clears the awaiter so it no longer references the pending task.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<System.Net.Http.HttpResponseMessage> captionInstance)
        {

            captionInstance = default;
        }
    }
}
