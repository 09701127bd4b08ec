/*
 * Holds one internal static enumerator over ContextEditor items, shared within this assembly.
 */
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class ImageLayout
    {
        internal static IEnumerator<ContextEditor> captionInstance;
    }
}
