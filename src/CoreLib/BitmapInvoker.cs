/*
 * Holds one internal static LayoutInfo field, shared across this assembly.
 */
using Seldevel.Settings;

namespace CoreLib
{
    internal sealed class BitmapInvoker
    {
        internal static LayoutInfo captionInstance;
    }
}
