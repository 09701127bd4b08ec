// Replaces Utils.BuilderSiteBitmapScope.UpdateOutline (address helpers): enumerates the addresses of a subnet; only this member.
using System.Collections.Generic;
using System.Net;

namespace Utils
{
    public partial class BuilderSiteBitmapScope
    {
        /// <summary>
        /// Enumerates the addresses of the subnet holding the given address, whose host part is
        /// hostBits wide. With two or more host bits the network and broadcast addresses are left
        /// out; a /31 or /32 gives all its addresses.
        /// </summary>
        public static IEnumerable<IPAddress> UpdateOutline(IPAddress address, int hostBits)
        {
            byte[] bytes = address.GetAddressBytes();
            ulong value = 0;
            foreach (byte b in bytes)
            {
                value = (value << 8) | b;
            }
            ulong size = 1UL << hostBits;
            ulong network = value & ~(size - 1);
            ulong first = hostBits >= 2 ? 1UL : 0UL;
            ulong last = hostBits >= 2 ? size - 2 : size - 1;
            for (ulong offset = first; offset <= last; offset++)
            {
                ulong current = network + offset;
                byte[] result = new byte[bytes.Length];
                for (int i = result.Length - 1; i >= 0; i--)
                {
                    result[i] = (byte)(current & 0xFF);
                    current >>= 8;
                }
                yield return new IPAddress(result);
            }
        }
    }
}
