/*
 * Declares a settings class that adds no members to what it inherits.
 */
namespace CoreLib
{
    using Seldevel.Settings;

    public class DeviceInfo : SettingsBase, Seldevel.PacketGenerator.IPacketGeneratorSettings
    {
    }
}
