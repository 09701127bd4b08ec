/*
 * Holds one internal static Func<int> callback, shared across the assembly.
 */
using System;

namespace CoreLib
{
    internal sealed class LineAttribute
    {
        internal static Func<int> captionInstance;
    }
}
