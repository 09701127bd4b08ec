// Replaces Utils.PaneSettingsBitmapScope.UpdateOutline (collection helpers): runs an action on each item; only this member.
using System;
using System.Collections.Generic;

namespace Utils
{
    public partial class PaneSettingsBitmapScope
    {
        /// <summary>
        /// Calls the action once for each item, in order.
        /// </summary>
        public static void UpdateOutline<T>(IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
            {
                action(item);
            }
        }
    }
}
