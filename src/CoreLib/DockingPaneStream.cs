/*
 * Holds one internal static Squad field, shared within the assembly.
 */
using Seldevel.Persistence;

namespace CoreLib
{
    internal sealed class DockingPaneStream
    {
        internal static Squad captionInstance;
    }
}
