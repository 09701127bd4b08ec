using System;

namespace CoreLib
{
    internal sealed class StreamEventArgs
    {
        internal static bool NavigateCondition(TimeSpan captionInstance, TimeSpan uriPosition)
        {
            return captionInstance > uriPosition;
        }
    }
}
