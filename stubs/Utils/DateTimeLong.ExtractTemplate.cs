// Replaces Utils' DateTime <-> long extensions (ExtractTemplate / CloneFile, dates as numbers in hub messages); only these members.
using System;

namespace Utils
{
    public static class DateTimeLong
    {
        /// <summary>
        /// The date as one number that CloneFile turns back into the same date and kind.
        /// </summary>
        public static long ExtractTemplate(this DateTime date)
        {
            return date.ToBinary();
        }

        /// <summary>
        /// The date a number from ExtractTemplate stands for.
        /// </summary>
        public static DateTime CloneFile(this long value)
        {
            return DateTime.FromBinary(value);
        }
    }
}
