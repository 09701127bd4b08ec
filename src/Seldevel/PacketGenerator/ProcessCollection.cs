using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace Seldevel.PacketGenerator {
    /// <summary>
    /// Settings type for packet generators; it adds no members beyond its base.
    /// </summary>
    public class ProcessCollection : SettingsBase, IPacketGeneratorSettings {

    }
}
