/*
 * Holds one internal static sequence of AssemblyTree items, shared within the assembly.
 */
using System.Collections.Generic;

namespace CoreLib
{
    internal sealed class DockingPaneAttribute
    {
        internal static IEnumerable<AssemblyTree> captionInstance;
    }
}
