/*
 * Holds one internal static client object, shared by code within the assembly.
 */
using MagHubClient;

namespace CoreLib
{
    internal sealed class MenuItemAttribute
    {
        internal static SentinelClient captionInstance;
    }
}
