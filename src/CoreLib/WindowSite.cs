/*
 * Returns a ToolbarInfo array's length as nuint: zero for an empty array, NullReferenceException
 * for a null one.
 */
using System;

namespace CoreLib
{
    internal sealed class WindowSite
    {
        internal static nuint NavigateCondition(ToolbarInfo[] captionInstance)
        {
            nuint sentTime;
            sentTime = (nuint)captionInstance.Length;
            return sentTime;
        }
    }
}
