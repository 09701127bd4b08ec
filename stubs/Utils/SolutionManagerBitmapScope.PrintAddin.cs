// Replaces Utils.SolutionManagerBitmapScope.PrintAddin (date helpers): a date (day only) as text; only this member.
using System;
using System.Globalization;

namespace Utils
{
    public partial class SolutionManagerBitmapScope
    {
        /// <summary>
        /// The day of the date as text.
        /// </summary>
        public static string PrintAddin(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
