/*
 * Serves time-ranged data points for one owner by fetching them from a GroupDictionary and
 * caching, per key, the points with the range they cover. A request reuses the cached entry when
 * that range covers the requested one and otherwise fetches again. The result is then trimmed,
 * de-duplicated and sorted.
 */
namespace CoreLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CoreLib;

    public class StubTable : FileList
    {
        private readonly long ownerId;
        private readonly ConfigOptions<int, FormTable> cache;
        private readonly GroupDictionary source;
        private const int CacheMinutes = 6;

        public StubTable(long ownerId, GroupDictionary source)
        {
            this.ownerId = ownerId;
            // The cache is created with a lifetime of CacheMinutes, six minutes.
            cache = new ConfigOptions<int, FormTable>(TimeSpan.FromMinutes(CacheMinutes));
            MenuItemSerializer.UpdateOutline.AllocateSolution(cache);
            this.source = source;
        }

        public long NavigateCondition
        {
            get { return ownerId; }
        }

        public void AllocateSolution()
        {
            cache.AllocateSolution();
        }

        public List<MethodToken> UpdateOutline(int key, DateTime start, DateTime end)
        {
            // A reused entry can span more than was asked for, so the points are filtered to
            // start..end inclusive, keep the first point per timestamp and are sorted ascending.
            return cache.UpdateOutline(key, k =>
            {
                return new FormTable
                {
                    DataPoints = source.NavigateCondition(ownerId, key, start, end),
                    Start = start,
                    End = end
                };
            }, (k, cached) =>
            {
                // Cached hours 0–10 and request 2–5 reuse the entry; request 8–12 ends past 10, so
                // it refetches.
                if (cached.Start > start || cached.End < end)
                {
                    return new FormTable
                    {
                        DataPoints = source.NavigateCondition(ownerId, key, start, end),
                        Start = start,
                        End = end
                    };
                }
                else
                {
                    return cached;
                }
            }).DataPoints.Where(data => data.Timestamp >= start && data.Timestamp <= end)
                .GroupBy(data => data.Timestamp)
                .Select(group => group.First())
                .OrderBy(data => data.Timestamp)
                .ToList();
        }

        /// <summary>
        /// Keeps the fetched points with the bounds they were fetched for, so later calls can test
        /// coverage.
        /// </summary>
        private class FormTable
        {
            public List<MethodToken> DataPoints { get; set; }
            public DateTime Start { get; set; }
            public DateTime End { get; set; }
        }
    }
}
