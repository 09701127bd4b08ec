using CoreLib;
using Remoting;
using Seldevel.Model;

namespace CoreLib
{
    [ConstructClass(ConstructType.PROGRAM_TREE)]
    public class PcitureHelper: BasicHost, IHost
    {
        /// <summary>
        /// Always converts to null, so any caller relying on this conversion receives no object.
        /// </summary>
        public static implicit operator ReferenceContext(PcitureHelper license)
        {
            return null;
        }

        /// <summary>
        /// Copies only alias, ID, IP address and host name; a null host throws.
        /// </summary>
        public static implicit operator PcitureHelper(ReferenceContext host)
        {
            return new PcitureHelper() { AliasName = host.AliasName, HostID = host.HostID, IPAddress = host.IPAddress, HostName = host.HostName };
        }
    }
}
