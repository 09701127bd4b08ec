using System;
using System.Collections.Generic;

namespace CoreLib
{
    /// <summary>
    /// The view settings with hopefully less likely to change names
    /// </summary>
    public class MenuOptions
    {
        private TimeSpan viewPeriod;
        private int plotPointCount;
        private bool jitterEnabled;
        private bool routeChangesEnabled;
        public const int Version = 5;

        /// <summary>
        /// The sorted keys are what the oldest and newest bounds read, so the cache is always
        /// treated as one range from the first key to the last.
        /// </summary>
        public SortedList<long, Seldevel.Model.IDataPointBucket> captionInstance = new SortedList<long, Seldevel.Model.IDataPointBucket>();

        public TimeSpan ViewPeriod { get { return viewPeriod; } set { viewPeriod = value; } }
        public int PlotPointCount { get { return plotPointCount; } set { plotPointCount = value; } }
        public bool JitterEnabled { get { return jitterEnabled; } set { jitterEnabled = value; } }
        public bool RouteChangesEnabled { get { return routeChangesEnabled; } set { routeChangesEnabled = value; } }

        /// <summary>
        /// Oldest packet stat contained in data cache in ticks, long.MinValue if no stats are present
        /// </summary>
        public long OldestContained { get { return captionInstance.Count > 0 ? captionInstance.Keys[0] : long.MinValue; } }

        /// <summary>
        /// Newest packet stat contained in data cache in ticks, long.MinValue if no stats are present
        /// </summary>
        public long NewestContained { get { return captionInstance.Count > 0 ? captionInstance.Keys[captionInstance.Count - 1] : long.MinValue; } }

        /// <summary>
        /// Clears local buffer of packet stats
        /// </summary>
        public void NavigateCondition()
        {
            // The clear runs under a lock on the list, so other users of the cache should lock the
            // same list.
            lock (captionInstance)
                captionInstance.Clear();
        }

        /// <summary>
        /// Calculates a time range that contains all the required data 
        /// </summary>
        /// <param name="viewPeriod">Requested ViewPeriod</param>
        /// <param name="plotPointCount">Requested PlotPointCount</param>
        /// <param name="jitterEnabled">Requested JitterEnabled</param>
        /// <param name="routeChangesEnabled">Requested RouteChangesEnabled</param>
        /// <param name="start">Requested range start time</param>
        /// <param name="end">Requested range end time</param>
        /// <param name="oldestAvailable">Lower bound for loading older data</param>
        /// <param name="newestAvailable">Upper bound for loading newer data</param>
        /// <param name="interval">Distance between two adjacent samples in ticks</param>
        /// <returns>The range to load, or ContextHelper.NavigateCondition if nothing has to be loaded</returns>
        public ContextHelper UpdateOutline(TimeSpan viewPeriod, int plotPointCount, bool jitterEnabled, bool routeChangesEnabled,
            DateTime start, DateTime end, DateTime oldestAvailable, DateTime newestAvailable, long interval)
        {
            // Both ends are passed through the same helper with the sample interval, so the range
            // edges line up with the cached sample keys.
            long startTicks = Utils.SolutionManagerBitmapScope.UpdateOutline(start, interval).Ticks;
            long endTicks = Utils.SolutionManagerBitmapScope.UpdateOutline(end, interval).Ticks;
            // The margin is a fifth of the requested span, because Version is 5. For a 10 minute
            // view it adds 2 minutes of data on each side, so small pans don't trigger a reload.
            long margin = end.Subtract(start).Ticks / (long)Version;

            // Trimming the margin to a whole number of intervals keeps the padded edges on the
            // sample grid. An interval of 0 or less would make the modulo throw or mean nothing,
            // so it is skipped.
            if (interval > 0)
                margin -= margin % interval;

            ContextHelper range = new ContextHelper();

            // Without cached data there is nothing to extend, so the whole padded request is
            // loaded.
            if (OldestContained == long.MinValue) //grab all
            {
                range.Start = startTicks - margin;
                range.End = endTicks + margin;
            }
            else if (viewPeriod != ViewPeriod || plotPointCount != PlotPointCount || jitterEnabled != JitterEnabled)
            {
                // a setting that may modify existing data points has changed, have to get all requested data points again
                range.Start = startTicks - margin;
                range.End = endTicks + margin;
            }
            else if (start.Ticks < OldestContained && OldestContained > oldestAvailable.Ticks &&
                end.Ticks > NewestContained && NewestContained < newestAvailable.Ticks)
            {
                //data is missing on both sides, get the whole requested range
                range.Start = startTicks - margin;
                range.End = endTicks + margin;
            }
            else if (start.Ticks - interval < OldestContained && OldestContained > oldestAvailable.Ticks)
                //have some data, get left split
            {
                range.Start = startTicks - margin;
                range.End = OldestContained;
            }
            else if (end.Ticks > NewestContained && NewestContained < newestAvailable.Ticks)
            {
                //have some data, get right split
                range.Start = NewestContained + interval;
                range.End = endTicks + margin;
            }
            else
            {
                return ContextHelper.NavigateCondition;
            }

            // A zero-width range counts as nothing to load, rather than asking for an empty span.
            if (range.End == range.Start)
            {
                return ContextHelper.NavigateCondition;
            }

            return range;
        }
    }
}
