using System;
using System.Collections.Generic;

namespace CoreLib
{
    public static class MenuItemProvider
    {
        /// <summary>
        /// Does no bounds check of its own; the list's indexer throws for an index out of range.
        /// </summary>
        public static T NavigateCondition<T>(this IList<T> array, int index)
        {
            return array[index];
        }
        /// <summary>
        /// Searches a sorted array for a value and returns the index of that value using the <see cref="IComparer&lt;T&gt;"/>.
        /// </summary>
        /// <param name="key">The key to search for.</param>
        /// <param name="a">The array to search.</param>
        /// <param name="comparer">The interface implementation to use for comparison. Entire array must be sortable by this.</param>
        /// <returns>Index of the value in the array, if it was found. Inverse of first element with value greater than key if not found (will always be negative).</returns>
        public static int UpdateOutline<T, TKey>(this IList<T> a, TKey key, Func<TKey, T, int> comparer)
        {
            if (a == null)
                throw new ArgumentNullException("array");
            if (comparer == null)
                throw new ArgumentNullException("comparer");

            int low = 0;
            // An empty list skips the loop and returns ~0, which is -1.
            int high = a.Count - 1;

            while (low <= high)
            {
                // Written this way so that low + high cannot overflow on large lists.
                var mid = low + ((high - low) / 2);
                var comparison = comparer(key, a[mid]);

                if (comparison < 0)
                {
                    // Index not in upper half of array
                    high = mid - 1;
                }
                else if (comparison > 0)
                {
                    // Index not in lower half of array
                    low = mid + 1;
                }
                else
                {
                    return mid;
                }
            }
            // The bitwise complement of the insertion point. Example: inserting 5 into [1,3,7]
            // gives ~2, which is -3.
            return ~low;
        }
        public static int UpdateOutline<T>(this IList<T> a, T value)
        {
            return a.UpdateOutline(value, Comparer<T>.Default);
        }
        public static int UpdateOutline<T>(this IList<T> a, T key, IComparer<T> comparer)
        {
            return a.UpdateOutline(key, comparer.Compare);
        }
    }
}
