namespace CoreLib
{
    internal sealed class ConfigTree
    {
        /// <summary>
        /// Default-initializes the referenced awaiter so it no longer holds a task.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<Seldevel.Licensing.RemoteLicense> captionInstance)
        {

            captionInstance = default;
        }
    }
}
