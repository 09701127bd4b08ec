// Replaces Utils.BitmapManagerBitmapScope.NavigateCondition (number helpers): rounds to a number of decimals; only this member.
using System;

namespace Utils
{
    public partial class BitmapManagerBitmapScope
    {
        /// <summary>
        /// Rounds the value to the given number of decimal places.
        /// </summary>
        public static double NavigateCondition(double value, int decimals)
        {
            return Math.Round(value, decimals);
        }
    }
}
