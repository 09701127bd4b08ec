// Replaces Utils.PaneSettingsBitmapScope.RegisterPackage (collection helpers): appends to an array; only this member.
using System;

namespace Utils
{
    public partial class PaneSettingsBitmapScope
    {
        /// <summary>
        /// Returns a new array holding the items of the given one (none when it is null) followed by
        /// the new item; the given array is left unchanged.
        /// </summary>
        public static T[] RegisterPackage<T>(T[] array, T item)
        {
            int length = array == null ? 0 : array.Length;
            T[] result = new T[length + 1];
            if (length > 0)
            {
                Array.Copy(array, result, length);
            }
            result[length] = item;
            return result;
        }
    }
}
