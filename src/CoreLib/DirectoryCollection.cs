/*
 * Holds one internal static OperationCanceledException, shared within this assembly.
 */
using System;

namespace CoreLib
{
    internal sealed class DirectoryCollection
    {
        internal static OperationCanceledException captionInstance;
    }
}
