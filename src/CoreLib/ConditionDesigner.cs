/*
 * Holds one internal static enumerator over ExceptionBundle items, shared assembly-wide.
 */
using Seldevel.ExceptionManagement;
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class ConditionDesigner
    {
        internal static IEnumerator<ExceptionBundle> captionInstance;
    }
}
