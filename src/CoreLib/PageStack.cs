namespace CoreLib
{
    internal sealed class PageStack
    {
        /// <summary>
        /// No import result: what a failed legacy import returns.
        /// </summary>
        internal static PartitionDictionary captionInstance;
    }
}
