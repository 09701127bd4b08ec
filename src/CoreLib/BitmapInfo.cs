namespace CoreLib
{
    internal sealed class BitmapInfo
    {
        /// <summary>
        /// Resets the ref awaiter to default; the caller's variable is cleared.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<StoreDesigner> captionInstance)
        {

            captionInstance = default;
        }
    }
}
