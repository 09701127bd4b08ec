/*
 * Converts the high-resolution stopwatch timestamp into 100-nanosecond ticks, as TimeSpan uses.
 */
using System.Diagnostics;

namespace CoreLib
{
    public static class QueueTree
    {
        public static long NavigateCondition()
        {
			long ticksPerSec = 10000000L;
			return (long)(((double)Stopwatch.GetTimestamp() / Stopwatch.Frequency) * ticksPerSec);
        }
    }
}
