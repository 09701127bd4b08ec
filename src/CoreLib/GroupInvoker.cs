/*
 * Holds one internal static ReferenceContext field, shared across this assembly.
 */
namespace CoreLib
{
    internal sealed class GroupInvoker
    {
        internal static ReferenceContext captionInstance;
    }
}
