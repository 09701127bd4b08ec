/*
 * Holds one internal static MetaUI.MetaSetting field, shared across this assembly.
 */
namespace CoreLib
{
    internal sealed class DockingPaneTree
    {
        internal static MetaUI.MetaSetting captionInstance;
    }
}
