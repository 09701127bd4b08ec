/*
 * Adds a TimeSpan to a DateTime, so 10:00 plus 90 minutes gives 11:30; a result outside DateTime's
 * range throws ArgumentOutOfRangeException.
 */
using System;

namespace CoreLib
{
    internal sealed class ViewAttribute
    {
        internal static DateTime NavigateCondition(DateTime captionInstance, TimeSpan uriPosition)
        {
            DateTime interval;

            interval = captionInstance + uriPosition;
            return interval;
        }
    }
}
