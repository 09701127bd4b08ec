namespace CoreLib
{
    internal sealed class BitmapHelper
    {
        /// <summary>
        /// Sets the awaiter to default so it drops its task reference.
        /// </summary>
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<System.Linq.ILookup<string, string>> captionInstance)
        {

            captionInstance = default;
        }
    }
}
