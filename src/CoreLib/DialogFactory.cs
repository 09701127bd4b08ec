using System;
using System.Linq;

namespace CoreLib
{
    internal sealed class DialogFactory
    {
        /// <summary>
        /// Always returns the handle of the static LINQ Enumerable class.
        /// </summary>
        internal static RuntimeTypeHandle NavigateCondition()
        {

            return typeof(Enumerable).TypeHandle;
        }
    }
}
