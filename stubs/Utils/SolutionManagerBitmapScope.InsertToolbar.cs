// Replaces Utils.SolutionManagerBitmapScope.InsertToolbar (date helpers): a date as text for logs; only this member.
using System;
using System.Globalization;

namespace Utils
{
    public partial class SolutionManagerBitmapScope
    {
        /// <summary>
        /// The date and time as sortable text; "never" for DateTime.MinValue.
        /// </summary>
        public static string InsertToolbar(DateTime date)
        {
            if (date == DateTime.MinValue)
                return "never";
            return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
