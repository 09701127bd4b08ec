using System.Net.Sockets;

namespace CoreLib
{
    /// <summary>
    /// The IP version a target string forces ("ipv4:"/"ipv6:" prefix); unknown allows both. The
    /// values match the AddressFamily numbers, so an address family casts to it directly.
    /// </summary>
    public enum IPAddressPrefix
    {
        unknown = 0,
        IPv4 = AddressFamily.InterNetwork,
        IPv6 = AddressFamily.InterNetworkV6,
    }
}
