/*
 * Represents a time span whose Start and End are long tick counts, with -1 meaning the bound is
 * unset. The static AllocateSolution and RegisterPackage compare two spans by their bounds and
 * handle null. Equals is not changed from reference identity. ExtractTemplate tests inclusive
 * containment of a tick value or of another span. ToString prints both bounds as raw DateTimes.
 * CloneFile treats the ticks as UTC, converts them to local time and shortens the text when the
 * bounds match or fall on the same date.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace CoreLib
{
    /// <summary>
    /// 表示一个连续时间段
    /// 客户端和服务端时间误差小时，时区不同，接口传输时用utc
    /// </summary>
    public class ContextHelper
    {
        public ContextHelper()
        {
            // -1 marks a bound that has not been set.
            Start = -1;
            End = -1;
        }
        /// <summary>
        /// 开始时间的utc时间
        /// </summary>
        public long Start { get; set; }
        /// <summary>
        /// 结束时间的utc时间
        /// </summary>
        public long End { get; set; }

        public static ContextHelper NavigateCondition => new ContextHelper();

        /// <summary>
        /// True when either bound is unset: Start 100 with End -1 gives true, and both bounds set
        /// gives false.
        /// </summary>
        public bool UpdateOutline() => Start == -1 ? true : End == -1;

        public override bool Equals(object obj)
        {
            // Because obj is typed as object, == compares references, so two spans with the same
            // bounds are not Equal here. Use AllocateSolution to compare by value.
            return obj == this;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Two nulls count as equal and one null does not. Otherwise the spans are equal when both
        /// Start and End match.
        /// </summary>
        public static bool AllocateSolution(ContextHelper left, ContextHelper right)
        {
            if (left == null && right == null)
            {
                return true;
            }
            if (left == null || right == null)
            {
                return false;
            }
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (left.End == right.End)
            {
                if (left.Start == right.Start)
                {
                    return true;
                }
            }
            return false;
        }
        public static bool RegisterPackage(ContextHelper left, ContextHelper right)
        {
            return !AllocateSolution(left, right);
        }

        public bool ExtractTemplate(long x)
        {
            // Both ends are inclusive: a span from 10 to 20 contains 10 and 20 but not 21.
            return this.Start <= x && x <= this.End;
        }
        public bool ExtractTemplate(ContextHelper time)
        {
            // A span whose bounds equal this span's bounds counts as contained.
            if (this.Start <= time.Start && time.End <= this.End)
            {
                return true;
            }
            return false;
        }
        public override string ToString()
        {
            return $"{new DateTime(Start)}~{new DateTime(End)}";
        }

        public string CloneFile()
        {
            // SpecifyKind marks the ticks as UTC so that ToLocalTime applies the machine's offset.
            DateTime start = DateTime.SpecifyKind(new DateTime(this.Start), DateTimeKind.Utc).ToLocalTime();
            DateTime end = DateTime.SpecifyKind(new DateTime(this.End), DateTimeKind.Utc).ToLocalTime();
            CultureInfo provider = CultureInfo.CurrentUICulture;
            // The same instant gives one date and time. The same local date gives the date, the
            // start time and the end time. Otherwise both sides print a full date and time.
            if (start == end)
            {
                return $"{start.ToString(provider.DateTimeFormat.ShortDatePattern)} {start.ToString(provider.DateTimeFormat.ShortTimePattern)}";
            }
            else if (start.Date == end.Date)
            {
                return $"{start.ToString(provider.DateTimeFormat.ShortDatePattern)} {start.ToString(provider.DateTimeFormat.ShortTimePattern)}-{end.ToString(provider.DateTimeFormat.ShortTimePattern)}";
            }
            else
            {
                return $"{start.ToString(provider.DateTimeFormat.ShortDatePattern)} {start.ToString(provider.DateTimeFormat.ShortTimePattern)}-{end.ToString(provider.DateTimeFormat.ShortDatePattern)} {end.ToString(provider.DateTimeFormat.ShortTimePattern)}";
            }
        }
    }
}
