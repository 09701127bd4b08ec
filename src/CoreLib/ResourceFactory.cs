using System.Net;
using System.Net.Sockets;

namespace CoreLib
{
    /// <summary>
    /// A DNS resolver (readable twin: IDnsResolver): NavigateCondition gives the names of an
    /// address, UpdateOutline the addresses of a name in one address family. ReferenceTable
    /// (System.Net.Dns), PageDictionary and AddinSite implement it.
    /// </summary>
    public interface ResourceFactory
    {
        string[] NavigateCondition(IPAddress address, bool uriPosition);
        IPAddress[] UpdateOutline(string hostName, AddressFamily family);
    }
}
