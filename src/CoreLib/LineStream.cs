/*
 * Holds one internal static ProjectEventArgs field, shared across this assembly.
 */
namespace CoreLib
{
    internal sealed class LineStream
    {
        internal static ProjectEventArgs captionInstance;
    }
}
