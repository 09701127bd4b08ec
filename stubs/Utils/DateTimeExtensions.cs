// Replaces the date helpers of Utils (the product's helper library): hub messages carry dates as a long, these convert to and from it.
using System;

namespace Utils
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// The date as UTC ticks; a local date is turned into UTC first, other dates are taken as
        /// UTC.
        /// </summary>
        public static long ExtractTemplate(this DateTime dateTime)
        {
            if (dateTime.Kind == DateTimeKind.Local)
            {
                dateTime = dateTime.ToUniversalTime();
            }
            return dateTime.Ticks;
        }

        /// <summary>
        /// The UTC date for a value made by ExtractTemplate.
        /// </summary>
        public static DateTime CloneFile(this long utcTicks)
        {
            return new DateTime(utcTicks, DateTimeKind.Utc);
        }
    }
}
