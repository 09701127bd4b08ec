/*
 * Holds one internal static IPacketGeneratorSettings field, shared within this assembly.
 */
using Seldevel.PacketGenerator;

namespace CoreLib
{
    internal sealed class ComponentTable
    {
        internal static IPacketGeneratorSettings captionInstance;
    }
}
