using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class CaptureActivity
    {
        /// <summary>
        /// The mode of collectors that Magneto manages (sessions loaded from the hub).
        /// </summary>
        internal const CollectorMode QueueIndex = CollectorMode.Magneto;
    }
}
