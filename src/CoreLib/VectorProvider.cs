/*
 * Returns a DirectoryInfo array's length as nuint, so three entries give 3; a null array throws
 * NullReferenceException.
 */
using System;

namespace CoreLib
{
    internal sealed class VectorProvider
    {
        internal static nuint NavigateCondition(System.IO.DirectoryInfo[] captionInstance)
        {
            nuint i;
            i = (uint)captionInstance.Length;
            return (nuint)i;
        }
    }
}
