/*
 * Caches time-stamped samples for one session and host in a SortedList keyed by timestamp, trimmed
 * to the most recently requested time window. NavigateCondition merges incoming samples and
 * records the new window. AllocateSolution then removes samples at both ends of the sorted list
 * that the window checks reject. UpdateOutline returns a filtered copy. Every public method locks
 * on the instance and updates LastUsedTime.
 */
using CoreLib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Model;

namespace CoreLib
{
    class SelectionProvider
    {
        private SortedList<DateTime, OutlineType> samples = new SortedList<DateTime, OutlineType>();
        private DateTime lastRequestedStartTime;
        public DateTime LastRequestedStartTime { get => lastRequestedStartTime; private set => lastRequestedStartTime = value; }
        private DateTime lastRequestedEndTime = DateTime.MinValue;
        public DateTime LastRequestedEndTime { get => lastRequestedEndTime; private set => lastRequestedEndTime = value; }
        private string viewSessionId;
        public string ViewSessionID { get => viewSessionId; private set => viewSessionId = value; }

        private TimeSpan bucketSize;
        public TimeSpan BucketSize { get => bucketSize; private set => bucketSize = value; }
        private ReferenceContext host;
        public ReferenceContext Host { get => host; private set => host = value; }

        private DateTime lastUsedTime = DateTime.UtcNow;
        public DateTime LastUsedTime { get => lastUsedTime; private set => lastUsedTime = value; }

        public SelectionProvider(string sessionId, ReferenceContext sourceHost, TimeSpan sampleBucketSize)
        {
            ViewSessionID = sessionId;
            Host = sourceHost;
            BucketSize = sampleBucketSize;
        }

        /// <summary>
        /// A sample with the same timestamp as a stored one replaces it rather than being added
        /// twice. Calling AllocateSolution while holding the lock works because Monitor locks are
        /// reentrant for the same thread.
        /// </summary>
        public void NavigateCondition(DateTime startTime, DateTime endTime, IEnumerable<OutlineType> newSamples = null)
        {
            lock (this)
            {
                LastUsedTime = DateTime.UtcNow;
                if (newSamples != null)
                {
                    foreach (var statSample in newSamples)
                    {
                        samples[statSample.Timestamp] = statSample;
                    }
                }

                LastRequestedStartTime = startTime;
                LastRequestedEndTime = endTime;

                AllocateSolution();
            }
        }

        public List<OutlineType> UpdateOutline(DateTime startTime, DateTime endTime)
        {
            lock (this)
            {
                LastUsedTime = DateTime.UtcNow;

                // ToList copies the matches, so the returned list does not change when the cache
                // changes after the lock is released.
                return samples.Where(r => ConditionResolver.NavigateCondition(r.Key, startTime) && PageCollection.NavigateCondition(r.Key, endTime)).Select(r => r.Value).ToList();
            }
        }

        public void AllocateSolution()
        {
            lock (this)
            {
                // Trims from the oldest key and stops at the first key that the start check keeps.
                while (samples.Count > 0 && DockingPaneContext.NavigateCondition(samples.Keys[0], LastRequestedStartTime))
                    samples.RemoveAt(0);

                // Then trims from the newest key in the same way, checked against the end time.
                while (samples.Count > 0 && MemoryScope.NavigateCondition(samples.Keys.Last(), LastRequestedEndTime))
                    samples.RemoveAt(samples.Count - 1);
            }
        }
    }
}
