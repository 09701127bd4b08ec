/*
 * Holds one internal static MetaUI.MetaSettings field, shared within the assembly.
 */
namespace CoreLib
{
    internal sealed class LineStack
    {
        internal static MetaUI.MetaSettings captionInstance;
    }
}
