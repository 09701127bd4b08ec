namespace CoreLib
{
    internal sealed class ComponentContext
    {
        /// <summary>
        /// Resets the tuple-result awaiter to default, releasing its task reference.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<(bool, string)> captionInstance)
        {

            captionInstance = default;
        }
    }
}
