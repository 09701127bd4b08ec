using System;

namespace CoreLib
{
    internal sealed class ConnectionEventArgs
    {
        /// <summary>
        /// Returns null for other exceptions, including ones that wrap an AggregateException.
        /// </summary>
        internal static AggregateException NavigateCondition(object captionInstance)
        {

            return captionInstance as AggregateException;
        }
    }
}
