using System;
using AngleSharp;

namespace CoreLib
{
    internal sealed class StreamOptions
    {
        /// <summary>
        /// Returns the handle for the type without needing any instance of it.
        /// </summary>
        internal static RuntimeTypeHandle NavigateCondition()
        {
            return typeof(BrowsingContext).TypeHandle;
        }
    }
}
