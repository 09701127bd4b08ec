namespace CoreLib
{
    internal sealed class VectorSite
    {
        /// <summary>
        /// The comment a loaded session's route adjustment is made with; holds null (no comment).
        /// </summary>
        internal static TreeNodeDictionary captionInstance;
    }
}
