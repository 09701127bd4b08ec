using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Seldevel.Utils
{
    /// <summary>
    /// Writes time spans as readable text ("1 hour 30 minutes") and reads such text back.
    /// </summary>
    public static class TimeSpanParser
    {
        private static readonly Regex PartPattern = new Regex(@"(\d+(?:\.\d+)?)\s*([a-z]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// All units from days down to milliseconds that are not zero, e.g. "2 days 3 hours";
        /// a zero span gives "0 seconds".
        /// </summary>
        public static string ToDisplayString(TimeSpan span)
        {
            return TimeSpanToDisplay(span, false);
        }

        /// <summary>
        /// As ToDisplayString; with largestUnitOnly only the largest unit is written, e.g. 90
        /// minutes gives "1 hour".
        /// </summary>
        public static string TimeSpanToDisplay(TimeSpan span, bool largestUnitOnly)
        {
            var parts = new List<string>();
            string sign = span < TimeSpan.Zero ? "-" : "";
            span = span.Duration();
            AddPart(parts, span.Days, "day");
            AddPart(parts, span.Hours, "hour");
            AddPart(parts, span.Minutes, "minute");
            AddPart(parts, span.Seconds, "second");
            AddPart(parts, span.Milliseconds, "millisecond");
            if (parts.Count == 0)
            {
                return "0 seconds";
            }
            return sign + (largestUnitOnly ? parts[0] : string.Join(" ", parts));
        }

        /// <summary>
        /// Reads text written by ToDisplayString, short unit names ("5 min", "2h 30m", "500ms")
        /// or the standard "hh:mm:ss" form. Text that is none of these gives a zero span.
        /// </summary>
        public static TimeSpan TimeSpanFromString(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return TimeSpan.Zero;
            }
            TimeSpan parsed;
            if (TimeSpan.TryParse(text.Trim(), CultureInfo.InvariantCulture, out parsed))
            {
                return parsed;
            }

            var result = TimeSpan.Zero;
            var matches = PartPattern.Matches(text);
            foreach (Match match in matches)
            {
                double amount = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                TimeSpan? unit = Unit(match.Groups[2].Value.ToLowerInvariant());
                if (unit == null)
                {
                    return TimeSpan.Zero;
                }
                result += TimeSpan.FromTicks((long)(unit.Value.Ticks * amount));
            }
            return result;
        }

        private static void AddPart(List<string> parts, int amount, string unit)
        {
            if (amount != 0)
            {
                parts.Add(amount + " " + unit + (amount == 1 ? "" : "s"));
            }
        }

        private static TimeSpan? Unit(string name)
        {
            switch (name)
            {
                case "d": case "day": case "days":
                    return TimeSpan.FromDays(1);
                case "h": case "hr": case "hrs": case "hour": case "hours":
                    return TimeSpan.FromHours(1);
                case "m": case "min": case "mins": case "minute": case "minutes":
                    return TimeSpan.FromMinutes(1);
                case "s": case "sec": case "secs": case "second": case "seconds":
                    return TimeSpan.FromSeconds(1);
                case "ms": case "millisecond": case "milliseconds":
                    return TimeSpan.FromMilliseconds(1);
                default:
                    return null;
            }
        }
    }
}
