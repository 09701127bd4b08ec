using Seldevel.Controller;

namespace CoreLib
{
    internal sealed class ProcessSet
    {
        internal static ICollector captionInstance;
    }
}
