using System;

namespace CoreLib
{
    internal sealed class ProjectList
    {
        internal static bool NavigateCondition(IntPtr captionInstance, IntPtr uriPosition)
        {
            return captionInstance == uriPosition;
        }
    }
}
