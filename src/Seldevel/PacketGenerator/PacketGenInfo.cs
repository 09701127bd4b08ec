using System;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// A packet generator type as registered under its ping type ID: how to make its settings
    /// and the generator itself.
    /// </summary>
    public class PacketGenInfo
    {
        public PacketGenInfo(string id, Func<PacketGenInfo, IPacketGeneratorSettings> createSettings, Func<PacketGenInfo, IPacketGenerator> createGenerator)
        {
            ID = id;
            CreateSettings = createSettings;
            CreateGenerator = createGenerator;
        }

        public string ID { get; private set; }

        public Func<PacketGenInfo, IPacketGeneratorSettings> CreateSettings { get; private set; }

        public Func<PacketGenInfo, IPacketGenerator> CreateGenerator { get; private set; }
    }
}
