/*
 * Holds one internal static ContextHelper field, shared within the assembly.
 */
namespace CoreLib
{
    internal sealed class Form
    {
        internal static ContextHelper captionInstance;
    }
}
