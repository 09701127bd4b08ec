/*
 * Holds one internal static System.Threading Timer, shared across the assembly.
 */
using System.Threading;

namespace CoreLib
{
    internal sealed class EditorInvoker
    {
        internal static Timer captionInstance;
    }
}
