// Replaces Utils' loose date comparison (DateTime.EqualsNotStrict): two dates taken as the same instant; only this member.
using System;

namespace Utils
{
    public static partial class DateTimeComparison
    {
        /// <summary>
        /// True when both dates stand for the same instant to within a millisecond; a local date is
        /// turned into UTC first, so the same instant in another Kind still counts as equal.
        /// </summary>
        public static bool EqualsNotStrict(this DateTime first, DateTime second)
        {
            if (first.Kind == DateTimeKind.Local)
                first = first.ToUniversalTime();
            if (second.Kind == DateTimeKind.Local)
                second = second.ToUniversalTime();
            return Math.Abs(first.Ticks - second.Ticks) < TimeSpan.TicksPerMillisecond;
        }
    }
}
