using System;

namespace CoreLib
{
    internal sealed class PathSite
    {
        internal static bool NavigateCondition(Version captionInstance, Version uriPosition)
        {
            return captionInstance > uriPosition;
        }
    }
}
