/*
 * Holds one internal static OutlineType field, shared within this assembly.
 */
namespace CoreLib
{
    internal sealed class EditorQueue
    {
        internal static OutlineType captionInstance;
    }
}
