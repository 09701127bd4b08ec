namespace CoreLib
{
    internal sealed class SelectionInfo
    {
        /// <summary>
        /// Shared static reference for the whole process.
        /// </summary>
        internal static System.Collections.Generic.List<AssemblyTree> captionInstance;
    }
}
