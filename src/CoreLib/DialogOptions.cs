/*
 * Holds one internal static BuilderSiteBitmapScope field, shared across the assembly.
 */
using Utils;

namespace CoreLib
{
    internal sealed class DialogOptions
    {
        internal static BuilderSiteBitmapScope captionInstance;
    }
}
