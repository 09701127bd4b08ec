/*
 * Holds one internal static DatabaseFactory field, shared within the assembly.
 */
namespace CoreLib
{
    internal sealed class BitmapLoader
    {
        internal static DatabaseFactory captionInstance;
    }
}
