/*
 * Holds one internal static ILicense field, shared across this assembly.
 */
using Seldevel.Licensing;

namespace CoreLib
{
    internal sealed class BitmapTable
    {
        internal static ILicense captionInstance;
    }
}
