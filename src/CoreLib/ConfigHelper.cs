namespace CoreLib
{
    internal sealed class ConfigHelper
    {
        /// <summary>
        /// Resets the referenced awaiter to default so it holds no task.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<Zeroconf.IZeroconfHost> captionInstance)
        {

            captionInstance = default;
        }
    }
}
