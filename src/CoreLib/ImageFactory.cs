/*
 * Holds one internal static array of ReferenceContext items, shared across the assembly.
 */
namespace CoreLib
{
    internal sealed class ImageFactory
    {
        internal static ReferenceContext[] captionInstance;
    }
}
