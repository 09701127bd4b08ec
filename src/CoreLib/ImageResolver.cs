/*
 * Holds one internal static FileStream, shared by code within this assembly.
 */
namespace CoreLib
{
    internal sealed class ImageResolver
    {
        internal static System.IO.FileStream captionInstance;
    }
}
