/*
 * Holds one internal static Exception field, shared across this assembly.
 */
using System;

namespace CoreLib
{
    internal sealed class AssemblyType
    {
        internal static Exception captionInstance;
    }
}
