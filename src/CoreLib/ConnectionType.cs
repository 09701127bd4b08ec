/*
 * Holds a single internal static field, shared by all code in this assembly.
 */
using MagHubShared;

namespace CoreLib
{
    internal sealed class ConnectionType
    {
        internal static MagHubConfigUrl captionInstance;
    }
}
