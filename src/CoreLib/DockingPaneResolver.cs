/*
 * Holds one internal static EditorStack field, shared across this assembly.
 */
namespace CoreLib
{
    internal sealed class DockingPaneResolver
    {
        internal static EditorStack captionInstance;
    }
}
