// Replaces MacAddressVendorLookup.AddressMatcher: finds the vendor of a hardware address in the table read by MacVendorBinaryReader.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace MacAddressVendorLookup
{
    public class AddressMatcher
    {
        private readonly List<MacVendorBinaryReader.Entry> entries;

        public AddressMatcher(MacVendorBinaryReader reader)
        {
            // Longest prefixes first, so a block registered inside another vendor's range wins.
            entries = reader.Entries.OrderByDescending(entry => entry.Bits).ToList();
        }

        /// <summary>
        /// Returns the entry with the longest prefix matching the address, or null when none matches
        /// or the address is null or not 6 bytes long.
        /// </summary>
        public MacVendorInfo FindInfo(PhysicalAddress address)
        {
            byte[] bytes = address?.GetAddressBytes();
            if (bytes == null || bytes.Length != 6)
            {
                return null;
            }
            ulong value = 0;
            foreach (byte b in bytes)
            {
                value = (value << 8) | b;
            }
            foreach (MacVendorBinaryReader.Entry entry in entries)
            {
                if ((value & MacVendorBinaryReader.Entry.MaskOf(entry.Bits)) == entry.Prefix)
                {
                    return entry.Info;
                }
            }
            return null;
        }
    }
}
