/*
 * Holds one internal static SharpZipLib ZipFile, shared within this assembly.
 */
using ICSharpCode.SharpZipLib.Zip;

namespace CoreLib
{
    internal sealed class MemoryEventArgs
    {
        internal static ZipFile captionInstance;
    }
}
