using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace CoreLib
{
    /// <summary>
    /// Scheduler for the licence re-checks: runs each action once at its time. An exception
    /// thrown by an action is passed to NavigateCondition.
    /// </summary>
    public class DialogSite
    {
        class Item
        {
            public DateTime When;
            public Action Action;
            public string Name;
            public Timer Timer;
        }

        // A timer cannot wait longer than this; longer waits are taken in steps.
        static readonly TimeSpan LongestWait = TimeSpan.FromDays(30);

        readonly List<Item> items = new List<Item>();
        readonly object sync = new object();

        public event Action<Exception> NavigateCondition;

        /// <summary>
        /// Schedules <paramref name="action"/> at <paramref name="when"/>; a time already past runs
        /// at once.
        /// </summary>
        public void AllocateSolution(DateTime when, Action action, string name)
        {
            var item = new Item { When = when.ToUniversalTime(), Action = action, Name = name };
            lock (sync)
            {
                items.Add(item);
                item.Timer = new Timer(Fire, item, Timeout.Infinite, Timeout.Infinite);
                Arm(item);
            }
        }

        /// <summary>
        /// Drops every scheduled action.
        /// </summary>
        public void ExtractTemplate()
        {
            lock (sync)
            {
                foreach (var item in items)
                    item.Timer.Dispose();
                items.Clear();
            }
        }

        /// <summary>
        /// The scheduled actions, for debug output.
        /// </summary>
        public string CloneFile()
        {
            lock (sync)
            {
                return string.Join("; ", items.OrderBy(i => i.When).Select(i => i.Name + " @ " + i.When.ToString("u")));
            }
        }

        void Arm(Item item)
        {
            TimeSpan wait = item.When - DateTime.UtcNow;
            if (wait < TimeSpan.Zero)
                wait = TimeSpan.Zero;
            if (wait > LongestWait)
                wait = LongestWait;
            item.Timer.Change(wait, Timeout.InfiniteTimeSpan);
        }

        void Fire(object state)
        {
            var item = (Item)state;
            lock (sync)
            {
                if (!items.Contains(item))
                    return;
                if (item.When > DateTime.UtcNow)
                {
                    Arm(item);
                    return;
                }
                items.Remove(item);
                item.Timer.Dispose();
            }
            try
            {
                item.Action();
            }
            catch (Exception ex)
            {
                NavigateCondition?.Invoke(ex);
            }
        }
    }
}
