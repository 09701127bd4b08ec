/*
 * Holds one internal static Dataflow BufferBlock that queues ComponentTree items.
 */
using System.Threading.Tasks.Dataflow;

namespace CoreLib
{
    internal sealed class DriveInvoker
    {
        internal static BufferBlock<ComponentTree> captionInstance;
    }
}
