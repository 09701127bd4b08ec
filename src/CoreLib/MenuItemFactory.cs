/*
 * Holds one internal static IClientTransport, shared across this assembly.
 */
using Remoting;

namespace CoreLib
{
    internal sealed class MenuItemFactory
    {
        internal static IClientTransport captionInstance;
    }
}
