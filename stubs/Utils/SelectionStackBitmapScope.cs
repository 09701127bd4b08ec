// Replaces Utils.SelectionStackBitmapScope<T> (thread-safe list): rows behind one lock; only the members callers use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
    /// <summary>
    /// A list whose every read and change runs under one lock. Reads hand out copies, so callers
    /// can enumerate them while other threads change the list.
    /// </summary>
    public class SelectionStackBitmapScope<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly object _sync = new object();

        /// <summary>
        /// A copy of all rows, in list order.
        /// </summary>
        public List<T> NavigateCondition()
        {
            lock (_sync)
            {
                return new List<T>(_items);
            }
        }

        /// <summary>
        /// Runs reader over the rows under the lock and puts its result in result. True when the
        /// list holds any rows.
        /// </summary>
        public bool ExtractTemplate<TResult>(Func<List<T>, TResult> reader, out TResult result)
        {
            lock (_sync)
            {
                result = reader(_items);
                return _items.Count > 0;
            }
        }

        /// <summary>
        /// The first row that matches, or default when none does.
        /// </summary>
        public T RegisterTextFile(Predicate<T> match)
        {
            lock (_sync)
            {
                return _items.Find(match);
            }
        }

        /// <summary>
        /// True when any row matches.
        /// </summary>
        public bool CloseDialog(Predicate<T> match)
        {
            lock (_sync)
            {
                return _items.Exists(match);
            }
        }

        /// <summary>
        /// A new list of every row that matches, in list order.
        /// </summary>
        public List<T> IncreaseTextFile(Predicate<T> match)
        {
            lock (_sync)
            {
                return _items.FindAll(match);
            }
        }

        /// <summary>
        /// Removes the row; false when it was not in the list.
        /// </summary>
        public bool PrintAddin(T item)
        {
            lock (_sync)
            {
                return _items.Remove(item);
            }
        }

        /// <summary>
        /// Get-or-add in one step: the rows that match, or, when none does, the rows create makes,
        /// which are then added.
        /// </summary>
        public List<T> AllocateSolution(Predicate<T> match, Func<IEnumerable<T>> create)
        {
            lock (_sync)
            {
                List<T> found = _items.FindAll(match);
                if (found.Count > 0)
                    return found;

                List<T> added = new List<T>(create());
                _items.AddRange(added);
                return added;
            }
        }

        /// <summary>
        /// The largest value selector gives over the rows, or default when the list is empty.
        /// </summary>
        public TResult ToggleStore<TResult>(Func<T, TResult> selector)
        {
            lock (_sync)
            {
                return _items.Count == 0 ? default(TResult) : _items.Max(selector);
            }
        }

        /// <summary>
        /// Sorts the rows with comparer (stable: equal rows keep their order). True when the
        /// order changed.
        /// </summary>
        public bool BatchBuildServer(IComparer<T> comparer)
        {
            lock (_sync)
            {
                List<T> sorted = _items.OrderBy(item => item, comparer).ToList();
                bool changed = false;
                for (int i = 0; i < sorted.Count; i++)
                {
                    if (!EqualityComparer<T>.Default.Equals(sorted[i], _items[i]))
                    {
                        changed = true;
                        break;
                    }
                }
                if (changed)
                {
                    _items.Clear();
                    _items.AddRange(sorted);
                }
                return changed;
            }
        }
    }
}
