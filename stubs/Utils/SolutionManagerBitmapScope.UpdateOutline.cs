// Replaces Utils.SolutionManagerBitmapScope.UpdateOutline (date helpers): a time rounded down to its slot of a given length; only this member.
using System;

namespace Utils
{
    public partial class SolutionManagerBitmapScope
    {
        /// <summary>
        /// The start of the slot of intervalTicks that holds date (slots count from tick 0); an
        /// interval of 0 or less leaves the date as it is.
        /// </summary>
        public static DateTime UpdateOutline(DateTime date, long intervalTicks)
        {
            if (intervalTicks <= 0)
            {
                return date;
            }

            return new DateTime(date.Ticks - date.Ticks % intervalTicks, date.Kind);
        }
    }
}
