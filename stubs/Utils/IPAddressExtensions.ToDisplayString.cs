// Replaces Utils' IPAddress display extension (IPAddress.ToDisplayString): an address as shown to users; only this member.
using System.Net;

namespace Utils
{
    public static partial class IPAddressExtensions
    {
        /// <summary>
        /// The address in its usual text form; an IPv4 address carried as IPv6 is shown in IPv4
        /// form, and a missing address as an empty text.
        /// </summary>
        public static string ToDisplayString(this IPAddress address)
        {
            if (address == null)
                return string.Empty;
            return (address.IsIPv4MappedToIPv6 ? address.MapToIPv4() : address).ToString();
        }
    }
}
