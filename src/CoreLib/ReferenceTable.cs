/*
 * DNS lookups through System.Net.Dns, with one shared instance. UpdateOutline resolves a name and
 * keeps only addresses of the requested family. NavigateCondition does a reverse lookup and
 * returns the host name as a one-element array.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace CoreLib
{
    public class ReferenceTable : ResourceFactory
    {
        public ReferenceTable()
        {
        }

        public static readonly ReferenceTable instance = new ReferenceTable();

        public IPAddress[] UpdateOutline(string hostNameOrAddress, AddressFamily family)
        {
            return Dns.GetHostAddresses(hostNameOrAddress).Where(a => a.AddressFamily == family).ToArray();
        }
        /// <summary>
        /// 获取反向dns
        /// </summary>
        public string[] NavigateCondition(IPAddress address, bool throwIfResultsEmpty)
        {
            // The exception filter catches only when throwIfResultsEmpty is false, so any lookup
            // failure then gives an empty array. When the flag is true, the exception propagates.
            try
            {
                return new[] { Dns.GetHostEntry(address).HostName };
            }
            catch when (!throwIfResultsEmpty)
            {
                return new string[0];
            }
        }
    }
}
