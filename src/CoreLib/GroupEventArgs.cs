using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Common;

namespace CoreLib
{
    /// <summary>
    /// Set of aggregated sample ranges; most members lock on the list itself while reading or
    /// changing it.
    /// </summary>
    public class GroupEventArgs : List<ViewCollection>
    {
        private bool forceUpdate = false;
        private DateTime? startingPoint = null;
        private DateTime? latestAggregationPoint = null;

        public GroupEventArgs()
        {
        }

        public GroupEventArgs(List<ViewCollection> samples)
        {
            lock (this)
            {
                foreach (ViewCollection recordOfLatency in samples)
                {
                    Add(recordOfLatency);
                }
            }
        }


        public bool ForceUpdate
        {
            get { return forceUpdate; }
            set { forceUpdate = value; }
        }


        public DateTime? StartingPoint
        {
            get { return startingPoint; }
            set { startingPoint = value; }
        }


        public DateTime? LatestAggregationPoint
        {
            get { return latestAggregationPoint; }
            set { latestAggregationPoint = value; }
        }

        /// <summary>
        /// Earliest AggregationStart across samples, or null when empty.
        /// </summary>
        public DateTime? NavigateCondition
        {
            get
            {
                lock (this)
                {
                    if (this.Any())
                    {
                        return this.Min(sample => sample.AggregationStart);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Latest AggregationEnd across samples, or null when empty.
        /// </summary>
        public DateTime? UpdateOutline
        {
            get
            {
                lock (this)
                {
                    if (this.Any())
                    {
                        return this.Max(sample => sample.AggregationEnd);
                    }
                }

                return null;
            }
        }

        public void AllocateSolution(GroupEventArgs other)
        {
            lock (this)
            {
                Clear();

                AddRange(other);
            }
        }

        /// <summary>
        /// Trims the last sample whose end reaches each point back to that point; a point after
        /// every sample's end sets ForceUpdate instead.
        /// </summary>
        public void RegisterPackage(List<DateTime> points)
        {
            lock (this)
            {
                foreach (DateTime point in points)
                {
                    ViewCollection containingSample = this.Where(sample => sample.AggregationEnd >= point).LastOrDefault();

                    if (containingSample != null)
                    {
                        containingSample.AggregationEnd = point;
                    }
                    else
                    {
                        ForceUpdate = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the sample after current by start time, or null for the last one; this does not
        /// lock.
        /// </summary>
        public ViewCollection ExtractTemplate(ViewCollection current)
        {

            List<ViewCollection> ordered = this.OrderBy(sample => sample.AggregationStart).ToList();
            int index = ordered.IndexOf(current);

            if (index == Count - 1)
            {
                return null;
            }
            else
            {
                return ordered[index + 1];
            }
        }

        /// <summary>
        /// Lists time ranges still to fetch: from start to the first later sample, the gap after
        /// each incomplete sample up to the next one, and for the last incomplete sample the span
        /// up to now rounded by roundTo.
        /// </summary>
        public List<DateTimeRange> CloneFile(DateTime start, TimeSpan roundTo)
        {
            IOrderedEnumerable<ViewCollection> ordered;

            lock (this)
            {
                // Ordering is deferred, so the sort actually runs outside the lock each time
                // ordered is enumerated.
                ordered = this.OrderBy(sample => sample.AggregationStart);
            }

            List<DateTimeRange> ranges = new List<DateTimeRange>();

            ViewCollection boundarySample = EnumerableExtensions.MaxBy<ViewCollection, bool>(ordered, sample => sample.AggregationStart > start);

            if (boundarySample != null)
            {
                ranges.Add(new DateTimeRange(start, PartitionEditor.NavigateCondition(boundarySample.AggregationStart, roundTo)));
            }

            foreach (ViewCollection rangeDataSample in ordered)
            {
                if (!rangeDataSample.AggregationComplete)
                {
                    if (rangeDataSample == ordered.Last())
                    {
                        DateTimeRange openRange = new DateTimeRange(ViewAttribute.NavigateCondition(rangeDataSample.AggregationEnd, rangeDataSample.BucketSize), Utils.SolutionManagerBitmapScope.UpdateOutline(DateTime.UtcNow, roundTo.Ticks));
                        if (!ToolboxService.NavigateCondition(openRange.Start, openRange.End))
                        {
                            ranges.Add(openRange);
                        }
                    }
                    else
                    {
                        // A gap starts one bucket after the sample's end so its last bucket is not
                        // fetched twice.
                        DateTimeRange gap = new DateTimeRange(ViewAttribute.NavigateCondition(rangeDataSample.AggregationEnd, rangeDataSample.BucketSize), PartitionEditor.NavigateCondition(ExtractTemplate(rangeDataSample).AggregationStart, roundTo));

                        if (!ToolboxService.NavigateCondition(gap.Start, gap.End))
                        {
                            // Gaps ending at or before start are skipped.
                            if (gap.End > start)
                            {
                                ranges.Add(gap);
                            }
                        }
                    }
                }
            }

            return ranges;
        }

        /// <summary>
        /// Tells whether any sample overlaps start..end, with start pulled back to the earliest
        /// sample start when it lies later.
        /// </summary>
        public bool PrintAddin(DateTime start, DateTime end)
        {
            if (this.Any())
            {
                DateTime? earliest = NavigateCondition;
                if (earliest.HasValue ? start > earliest.GetValueOrDefault() : false)
                {
                    start = NavigateCondition.Value;
                }
            }

            DateTimeRange range = new DateTimeRange(start, end);
            return this.Any(sample => sample.NavigateCondition.Intersects(range));
        }
    }
}
