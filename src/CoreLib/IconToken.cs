/*
 * Holds one internal static list of IComment items, shared assembly-wide.
 */
using Seldevel.Model;
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class IconToken
    {
        internal static List<IComment> captionInstance;
    }
}
