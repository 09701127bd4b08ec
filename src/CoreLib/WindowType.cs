/*
 * Returns an ISessionSnapshot array's length as nuint through a uint cast, which loses nothing
 * because array lengths are never negative.
 */
using System;
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class WindowType
    {
        internal static nuint NavigateCondition(ISessionSnapshot[] captionInstance)
        {
            nuint parentControl;
            parentControl = (uint)captionInstance.Length;
            return (nuint)parentControl;
        }
    }
}
