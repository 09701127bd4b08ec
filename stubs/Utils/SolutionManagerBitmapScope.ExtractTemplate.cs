// Replaces Utils.SolutionManagerBitmapScope.ExtractTemplate / CloneFile (date helpers): a date as one sortable number (UTC ticks) and back; only these members.
using System;

namespace Utils
{
    public static partial class SolutionManagerBitmapScope
    {
        /// <summary>
        /// The date as UTC ticks, so stored dates sort in time order.
        /// </summary>
        public static long ExtractTemplate(this DateTime date)
        {
            return (date.Kind == DateTimeKind.Utc ? date : date.ToUniversalTime()).Ticks;
        }

        /// <summary>
        /// The local date a number from ExtractTemplate stands for.
        /// </summary>
        public static DateTime CloneFile(this long utcTicks)
        {
            return new DateTime(utcTicks, DateTimeKind.Utc).ToLocalTime();
        }
    }
}
