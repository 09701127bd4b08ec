/*
 * Holds one internal static array of Func<string> callbacks, shared assembly-wide.
 */
using System;

namespace CoreLib
{
    internal sealed class BitmapContext
    {
        internal static Func<string>[] captionInstance;
    }
}
