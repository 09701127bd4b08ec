/*
 * Holds one internal static NetworkInterfaceData field, shared within the assembly.
 */
using Seldevel.PacketGenerator;

namespace CoreLib
{
    internal sealed class BitmapEditor
    {
        internal static NetworkInterfaceData captionInstance;
    }
}
