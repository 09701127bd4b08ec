namespace CoreLib
{
    internal sealed class AspectResolver
    {
        /// <summary>
        /// Writes the default awaiter back through the ref, dropping its task.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<System.Threading.Tasks.Task> captionInstance)
        {

            captionInstance = default;
        }
    }
}
