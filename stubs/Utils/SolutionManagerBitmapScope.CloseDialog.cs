// Replaces Utils.SolutionManagerBitmapScope.CloseDialog (date helpers): the time of day of a date as text; only this member.
using System;
using System.Globalization;

namespace Utils
{
    public partial class SolutionManagerBitmapScope
    {
        /// <summary>
        /// The time of day with milliseconds, so two samples of the same second tell apart.
        /// </summary>
        public static string CloseDialog(DateTime date)
        {
            return date.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }
    }
}
