// Replaces Utils.StubTreeBitmapScope.NavigateCondition (size helpers): a byte count as text in B/KB/MB/GB/TB; only this member.
using System;

namespace Utils
{
    public partial class StubTreeBitmapScope
    {
        static readonly string[] units = { "B", "KB", "MB", "GB", "TB" };

        /// <summary>
        /// The size in the largest unit (steps of 1024) that keeps the value at 1 or more, rounded to
        /// the given decimals, followed by the suffix.
        /// </summary>
        public static string NavigateCondition(long bytes, int decimals, string suffix)
        {
            double value = bytes;
            int unit = 0;
            while (Math.Abs(value) >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return Math.Round(value, decimals) + " " + units[unit] + suffix;
        }
    }
}
