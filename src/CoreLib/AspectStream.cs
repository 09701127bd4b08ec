/*
 * Holds one internal static Uri, shared by code within this assembly.
 */
using System;

namespace CoreLib
{
    internal sealed class AspectStream
    {
        internal static Uri captionInstance;
    }
}
