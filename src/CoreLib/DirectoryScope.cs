/*
 * Holds one internal static sequence of ClientSentinelInfo items, shared assembly-wide.
 */
using System.Collections.Generic;
using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class DirectoryScope
    {
        internal static IEnumerable<ClientSentinelInfo> captionInstance;
    }
}
