/*
 * Caches ToolbarInfo objects keyed by DateTime ticks, all behind a lock on the dictionary.
 * Changing ForTimeSpan empties the cache, so entries built for one span are never reused for
 * another.
 */
using System;
using System.Collections.Generic;
using Seldevel.Controller;

namespace CoreLib
{
    public class ToolboxSet
    {
        /// <summary>
        /// Key is DateTime.Ticks, so two dates map to the same entry only when they are equal to
        /// the tick.
        /// </summary>
        Dictionary<long, ToolbarInfo> infos;

        public ToolboxSet()
        {
            infos = new Dictionary<long, ToolbarInfo>(100);
        }

        TimeSpan timeSpan = TimeSpan.Zero;

        public TimeSpan ForTimeSpan
        {
            set
            {
                // Setting the same span again keeps the cache; only a real change clears it.
                if (timeSpan != value)
                {
                    lock (infos)
                    {
                        timeSpan = value;
                        infos.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached entry when its HasDate matches; otherwise calls factory, still under
        /// the lock, and stores the result. A mismatch replaces the old entry rather than keeping
        /// both.
        /// </summary>
        public ToolbarInfo NavigateCondition(DateTime date, bool hasDate, Func<ToolbarInfo> factory)
        {
            ToolbarInfo target;
            ToolbarInfo value;
            lock (this.infos)
            {
                if (this.infos.TryGetValue(date.Ticks, out target))
                {
                    if (target.HasDate == hasDate)
                    {
                        value = target;
                    }
                    else
                    {
                        value = factory();
                        this.infos[date.Ticks] = value;
                    }
                }
                else
                {
                    target = factory();
                    this.infos.Add(date.Ticks, target);
                    value = target;
                }
            }
            return value;
        }
    }
}
