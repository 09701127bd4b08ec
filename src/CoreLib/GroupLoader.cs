/*
 * Holds one internal static AspectList field, shared within this assembly.
 */
using Seldevel.Common;

namespace CoreLib
{
    internal sealed class GroupLoader
    {
        internal static AspectList captionInstance;
    }
}
