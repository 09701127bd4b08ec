using Seldevel.Model;

namespace CoreLib
{
    internal sealed class NetworkLayout
    {
        internal static IComment captionInstance;
    }
}
