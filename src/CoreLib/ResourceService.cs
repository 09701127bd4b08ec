namespace CoreLib
{
    internal sealed class ResourceService
    {
        /// <summary>
        /// Throws InvalidCastException unless the object is a MemoryTree; null passes.
        /// </summary>
        internal static MemoryTree NavigateCondition(object captionInstance)
        {
            return (MemoryTree)captionInstance;
        }
    }
}
