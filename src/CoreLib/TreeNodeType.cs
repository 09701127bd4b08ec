namespace CoreLib
{
    internal sealed class TreeNodeType
    {
        internal static NodeEditor captionInstance;
    }
}
