namespace CoreLib
{
    internal sealed class DeviceHelper
    {
        /// <summary>
        /// Resets the referenced awaiter to default so it releases its task.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<System.Collections.Generic.List<string>> captionInstance)
        {

            captionInstance = default;
        }
    }
}
