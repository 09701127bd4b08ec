/*
 * Holds one internal static IFormatProvider, shared by code in this assembly.
 */
using System;

namespace CoreLib
{
    internal sealed class CommandInfo
    {
        internal static IFormatProvider captionInstance;
    }
}
