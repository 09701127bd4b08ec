/*
 * Holds a collector ID and a host's ID, alias and name as plain settable fields. The IHost
 * constructor copies only the three host values, so CollectorID stays null, and the parameterless
 * constructor leaves every field at its default.
 */
using Remoting;
using Seldevel.Model;

namespace CoreLib {
    [ConstructClass(ConstructType.ORMObject)]
    public class ClientResolver : IHostNameResolutionArgs
    {
        string collectorID;
        public string CollectorID
        {
            get { return collectorID; }
            set { collectorID = value; }
        }
        int hostID;
        public int HostID
        {
            get { return hostID; }
            set { hostID = value; }
        }
        string aliasName;
        public string AliasName
        {
            get { return aliasName; }
            set { aliasName = value; }
        }
        string hostName;
        public string HostName
        {
            get { return hostName; }
            set { hostName = value; }
        }

        public ClientResolver(IHost host)
        {
            HostID = host.HostID;
            AliasName = host.AliasName;
            HostName = host.HostName;
        }

        public ClientResolver() { }
    }
}
