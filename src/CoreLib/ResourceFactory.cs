using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace CoreLib
{
    /// <summary>
    /// The DNS resolver (IDnsResolver) of the collectors: reverse lookups with a cache, and
    /// forward lookups filtered by address family.
    /// </summary>
    public class ResourceFactory : IDnsResolver
    {
        private readonly ConcurrentDictionary<IPAddress, string[]> reverseCache = new ConcurrentDictionary<IPAddress, string[]>();

        public string[] GetHostNames(IPAddress address, bool useCache)
        {
            if (useCache && reverseCache.TryGetValue(address, out string[] cached))
                return cached;
            string[] names;
            try
            {
                IPHostEntry entry = Dns.GetHostEntry(address);
                names = new[] { entry.HostName }.Concat(entry.Aliases).Where(n => !string.IsNullOrEmpty(n)).ToArray();
            }
            catch (SocketException)
            {
                names = new string[0];
            }
            reverseCache[address] = names;
            return names;
        }

        public IPAddress[] GetAddresses(string hostName, AddressFamily addressFamily)
        {
            return Dns.GetHostAddresses(hostName).Where(a => addressFamily == AddressFamily.Unspecified || a.AddressFamily == addressFamily).ToArray();
        }
    }
}
