namespace CoreLib
{
    internal sealed class DomainOptions
    {
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<DirectorySet> captionInstance)
        {

            // Resets the referenced awaiter to default so it holds no task.
            captionInstance = default;
        }
    }
}
