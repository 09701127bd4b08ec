using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CoreLib
{
    public static class PackageService
    {
        /// <summary>
        /// Returns the first unicast address of the family, skipping IPv6 link-local ones; null
        /// when none matches.
        /// </summary>
        public static IPAddress NavigateCondition(this NetworkInterface networkInterface, AddressFamily addressFamily)
        {
            return networkInterface.GetIPProperties().UnicastAddresses
                .Select(unicastAddress => unicastAddress.Address)
                .FirstOrDefault(address => address.AddressFamily == addressFamily && !address.IsIPv6LinkLocal);
        }

        /// <summary>
        /// Copies source into an array of exactly length bytes, filling the tail with spaces; a
        /// longer source is cut, and length below 1 gives an empty array.
        /// </summary>
        public static byte[] UpdateOutline(int length, byte[] source)
        {
            if (length < 1)
            {
                return new byte[0];
            }

            var result = new byte[length];

            for (var index = 0; index < length; index++)
            {
                if (source.Length > index)
                {
                    result[index] = source[index];
                }
                else
                {
                    result[index] = (byte)' ';
                }
            }

            return result;
        }
    }
}
