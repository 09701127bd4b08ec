/*
 * Holds one internal static Dataflow BufferBlock that queues SsdpDevice items.
 */
using System.Threading.Tasks.Dataflow;
using SsdpRadar;

namespace CoreLib
{
    internal sealed class ActivityStream
    {
        internal static BufferBlock<SsdpDevice> captionInstance;
    }
}
