/*
 * Holds one internal static list of int values, shared assembly-wide.
 */
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class ContextSerializer
    {
        internal static List<int> captionInstance;
    }
}
