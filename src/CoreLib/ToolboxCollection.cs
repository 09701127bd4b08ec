namespace CoreLib
{
    internal sealed class ToolboxCollection
    {
        internal static ContextEditor captionInstance;
    }
}
