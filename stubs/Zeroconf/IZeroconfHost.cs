// Replaces Zeroconf.IZeroconfHost (a host that answered an mDNS query); only the members callers use.
namespace Zeroconf
{
    public interface IZeroconfHost
    {
        string DisplayName { get; }

        string IPAddress { get; }
    }

    internal class ZeroconfHost : IZeroconfHost
    {
        public string DisplayName { get; set; }

        public string IPAddress { get; set; }
    }
}
