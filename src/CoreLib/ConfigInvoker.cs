/*
 * Holds one internal static list of long values, shared assembly-wide.
 */
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class ConfigInvoker
    {
        internal static List<long> captionInstance;
    }
}
