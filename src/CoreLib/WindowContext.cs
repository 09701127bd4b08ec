/*
 * Returns a StackFrame array's length as nuint; an empty array gives 0 and a null array throws
 * NullReferenceException.
 */
using System;

namespace CoreLib
{
    internal sealed class WindowContext
    {
        internal static nuint NavigateCondition(System.Diagnostics.StackFrame[] captionInstance)
        {
            nuint value;
            value = (nuint)captionInstance.Length;
            return value;
        }
    }
}
