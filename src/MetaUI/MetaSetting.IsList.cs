using System;
using System.Collections;

namespace MetaUI
{
    public partial class MetaSetting
    {
        /// <summary>
        /// A list is a resizable IList (arrays are not); dictionaries are not lists.
        /// </summary>
        private static bool IsList(Type type, object value)
        {
            return value is IList && !type.IsArray;
        }
    }
}
