/*
 * Returns the number of INode entries in an array as nuint; a null array throws
 * NullReferenceException.
 */
using System;
using AngleSharp.Dom;

namespace CoreLib
{
    internal sealed class WindowList
    {
        internal static nuint NavigateCondition(INode[] captionInstance)
        {
            nuint nextSession;
            nextSession = (nuint)captionInstance.Length;
            return (nuint)nextSession;
        }
    }
}
