/*
 * Range between two DateTimes. It offers overlap and containment tests built on the comparisons in
 * ConditionResolver and PageCollection, and a factory that builds the Sunday-based week containing
 * a given date.
 */
using Remoting;
using System;
using System.Net.NetworkInformation;

namespace Seldevel.Common
{
    using CoreLib;
    [ConstructClass(ConstructType.Root)]
    public class DateTimeRange : IDateTimeRange
    {
        public DateTimeRange(DateTime start, DateTime end)
        {
            this.Start = start;
            this.End = end;
        }
        public DateTimeRange()
        {
        }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public bool Intersects(DateTimeRange test)
        {
            // The ranges do not intersect when either range's check against the other's far bound
            // passes; otherwise they do.
            if (ConditionResolver.NavigateCondition(Start, test.End))
                return false;

            if (ConditionResolver.NavigateCondition(test.Start, End))
                return false;

            return true;
        }

        public bool Contains(DateTime test)
        {
            return PageCollection.NavigateCondition(Start, test) &&
                PageCollection.NavigateCondition(test, End);
        }

        public bool Contains(DateTimeRange test)
        {
            if (PageCollection.NavigateCondition(Start, test.Start))
                return PageCollection.NavigateCondition(test.End, End);
            return false;
        }

        public static DateTimeRange GetWeekRange(DateTime dt)
        {
            DayOfWeek startOfWeek = DayOfWeek.Sunday;
            // .Date drops the time of day before stepping back one day at a time. A Wednesday
            // steps back three days to Sunday.
            DateTime weekStartDate = dt.Date;
            while (weekStartDate.DayOfWeek != startOfWeek)
            {
                weekStartDate = weekStartDate.AddDays(-1);
            }
            // The range ends 1 ms before the following Sunday's midnight, so it covers exactly
            // seven days.
            return new DateTimeRange(weekStartDate, weekStartDate.AddDays(7).AddMilliseconds(-1));
        }
    }
}
