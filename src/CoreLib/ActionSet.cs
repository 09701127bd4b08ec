/*
 * Holds one internal static enumerator over DirectoryHelper items, shared within the assembly.
 */
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class ActionSet
    {
        internal static IEnumerator<DirectoryHelper> captionInstance;
    }
}
