/*
 * Keeps keyed values that expire. A dictionary holds each value, and a priority queue holds the
 * same keys ranked by the UTC time of their last create or update. Every operation takes the write
 * lock, so the map and the queue change together and each key is either in both or in neither.
 * UpdateOutline creates or updates a value and stamps it with the current time. NavigateCondition
 * removes entries from the oldest end of the queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CoreLib
{
    using Priority_Queue;

    /// <summary>
    /// 设计存储TTL数据
    /// </summary>
    public class ConfigOptions<TKey, TValue> : PcitureProvider
    {
        /// <summary>
        /// Age limit: entries are checked against the current time minus this span.
        /// </summary>
        readonly TimeSpan _refreshInterval;
        /// <summary>
        /// The priority is the last write time, so the oldest key is at the front.
        /// </summary>
        readonly SimplePriorityQueue<TKey, DateTimeOffset> queue;
        readonly Dictionary<TKey, TValue> map;
        readonly ReaderWriterLockSlim locker;
        public ConfigOptions(TimeSpan refreshInterval)
        {
            locker = new ReaderWriterLockSlim();
            map = new Dictionary<TKey, TValue>();
            this._refreshInterval = refreshInterval;
            queue = new SimplePriorityQueue<TKey, DateTimeOffset>();
        }
        /// <summary>
        /// 不存在则创建值，否则更新值
        /// </summary>
        /// <returns>返回更新后的值</returns>
        public TValue UpdateOutline(TKey key, Func<TKey, TValue> createValue, Func<TKey, TValue, TValue> updateValue)
        {
            locker.EnterWriteLock();
            try
            {
                // Checking the map first means a key is never enqueued twice.
                if (map.TryGetValue(key, out var value))
                {
                    value = updateValue(key, value);
                    map[key] = value;
                    // Setting the priority to now moves the key behind all older keys, which
                    // delays its removal.
                    queue.UpdatePriority(key, DateTimeOffset.UtcNow/*利用优先级排序*/);
                }
                else
                {
                    value = createValue(key);
                    map.Add(key, value);
                    queue.Enqueue(key, DateTimeOffset.UtcNow);
                }
                return value;
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }
        public void AllocateSolution()
        {
            locker.EnterWriteLock();
            try
            {
                queue.Clear();
                map.Clear();
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }
        public void NavigateCondition()
        {
            locker.EnterWriteLock();
            try
            {
                // Example: with a 10-minute interval at 12:00 UTC the cutoff is 11:50.
                var nowLess = DateTimeOffset.UtcNow.Subtract(this._refreshInterval);
                // The loop stops at the first key that fails the check; later keys in the queue
                // have newer stamps.
                while (queue.Count > 0 && ReferenceToken.NavigateCondition(queue.GetPriority(queue.First), nowLess))
                {
                    var key = queue.Dequeue();
                    map.Remove(key);
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }
    }
}
