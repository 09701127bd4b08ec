/*
 * Declares a delegate that produces an IMetaStuff from a PacketGenInfo and generator settings.
 */
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace CoreLib
{
    public delegate IMetaStuff ActivityCollection(PacketGenInfo info, IPacketGeneratorSettings genSettings);
}
