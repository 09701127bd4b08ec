namespace CoreLib
{
    internal sealed class PaneTree
    {
        internal static TreeNodeSettings captionInstance;
    }
}
