using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    /// <summary>
    /// Ping types as hub messages carry them (GenericPacketType) between a viewer and an agent,
    /// whose packet generator lists may differ. The generic type is a ping type ID known to the
    /// sender; a receiver that does not know it uses its default generator (the first one).
    /// </summary>
    public static class DomainConverter
    {
        /// <summary>
        /// The generic packet type for a configured ping type: the ID itself when a generator has
        /// it, otherwise the default generator's ID.
        /// </summary>
        public static string NavigateCondition(IEnumerable<PacketGenInfo> packetGenInfos, string pingTypeID)
        {
            return Find(packetGenInfos, pingTypeID).ID;
        }

        /// <summary>
        /// The local ping type ID for a generic packet type from a hub message.
        /// </summary>
        public static string UpdateOutline(IEnumerable<PacketGenInfo> packetGenInfos, string genericPacketType)
        {
            return Find(packetGenInfos, genericPacketType).ID;
        }

        private static PacketGenInfo Find(IEnumerable<PacketGenInfo> packetGenInfos, string id)
        {
            return packetGenInfos.FirstOrDefault(p => string.Equals(p.ID, id, StringComparison.OrdinalIgnoreCase)) ?? packetGenInfos.First();
        }
    }
}
