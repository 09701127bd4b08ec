namespace CoreLib
{
    internal sealed class DiskTree
    {
        internal static void NavigateCondition(ref System.Runtime.CompilerServices.TaskAwaiter<byte[]> captionInstance)
        {

            // Resets the byte-array awaiter to default, dropping its task reference.
            captionInstance = default;
        }
    }
}
