/*
 * Declares a read-only long value, a query that returns MethodToken lists for an int and two
 * DateTime values, and a parameterless action.
 */
using System;
using System.Collections.Generic;

namespace CoreLib
{
    public interface FileList
    {
        long NavigateCondition { get; }
        List<MethodToken> UpdateOutline(int captionInstance, DateTime uriPosition, DateTime variableHeader);
        void AllocateSolution();
    }
}
