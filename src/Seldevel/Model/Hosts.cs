using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CoreLib;

namespace Seldevel.Model
{
    /// <summary>
    /// Every host a collector has seen, by host ID. ID 0 is the empty host that stands for a hop
    /// without answer, ID 1 the target; found hosts get IDs from 2 on.
    /// </summary>
    public class Hosts
    {
        private readonly Dictionary<int, ReferenceContext> hosts = new Dictionary<int, ReferenceContext>();
        private int lastHostID = 1;
        private long lastUpdateNumber;

        public event System.Action<ReferenceContext> HostCreated;
        public event HostUpdatedHandler HostUpdated;

        public Hosts()
        {
            EmptyHost = new ReferenceContext(0, BasicHost.UnknownHostName, IPAddress.None);
        }

        public ReferenceContext EmptyHost { get; private set; }

        public ReferenceContext TargetHost { get; private set; }

        public int Count
        {
            get { lock (hosts) return hosts.Count; }
        }

        public void SetTargetHost(ReferenceContext host)
        {
            if (host.HostID < 0)
                host.HostID = 1;
            lock (hosts)
                hosts[host.HostID] = host;
            TargetHost = host;
            Touch(host);
        }

        public ReferenceContext GetHostByHostID(int hostID)
        {
            if (hostID == 0)
                return EmptyHost;
            lock (hosts)
                return hosts.TryGetValue(hostID, out ReferenceContext host) ? host : null;
        }

        public List<ReferenceContext> GetHostsCopy()
        {
            lock (hosts)
                return hosts.Values.ToList();
        }

        public int[] GetHostDbIDs()
        {
            lock (hosts)
                return hosts.Values.Select(h => h.DbID).ToArray();
        }

        public List<ReferenceContext> GetHostsAfterUpdateNumber(long updateNumber)
        {
            lock (hosts)
                return hosts.Values.Where(h => h.UpdateNumber > updateNumber).ToList();
        }

        public void AddHostWithKnownID(ReferenceContext host)
        {
            lock (hosts)
            {
                hosts[host.HostID] = host;
                if (host.HostID > lastHostID)
                    lastHostID = host.HostID;
            }
            Touch(host);
        }

        /// <summary>
        /// Returns the known host with this address, unless it already stands at another hop of
        /// the same trace (otherTraces); then a new host is made. A new host gets its name from
        /// the resolver in the background when none is given.
        /// </summary>
        public ReferenceContext GetOrAddHost(ResourceFactory resolver, string hostName, IPAddress address, string aliasName, List<ReferenceContext> otherTraces)
        {
            ReferenceContext host;
            lock (hosts)
            {
                host = hosts.Values.FirstOrDefault(h => h.HostID > 1 && h.AllocateSolution(address) && (otherTraces == null || !otherTraces.Contains(h)));
                if (host != null)
                    return host;
                host = new ReferenceContext(++lastHostID, hostName, address, aliasName);
                hosts[host.HostID] = host;
            }
            Touch(host);
            HostCreated?.Invoke(host);
            if (string.IsNullOrEmpty(hostName) && resolver != null)
                Task.Run(() => ResolveName(resolver, host));
            return host;
        }

        /// <summary>
        /// Looks the host's name up again in the background.
        /// </summary>
        public void ReResolveName(ResourceFactory resolver, ReferenceContext host)
        {
            Task.Run(() => ResolveName(resolver, host));
        }

        private void ResolveName(ResourceFactory resolver, ReferenceContext host)
        {
            string[] names = resolver.NavigateCondition(host.IPAddress, false);
            if (names != null && names.Length > 0 && !string.IsNullOrEmpty(names[0]))
                SetDnsHostName(host, names[0]);
        }

        public void SetDnsHostName(ReferenceContext host, string hostName)
        {
            host.HostName = hostName;
            Touch(host);
        }

        public void SetAliasName(ReferenceContext host, string aliasName)
        {
            host.AliasName = aliasName;
            Touch(host);
        }

        private void Touch(ReferenceContext host)
        {
            long updateNumber;
            lock (hosts)
                updateNumber = ++lastUpdateNumber;
            host.UpdateNumber = updateNumber;
            HostUpdated?.Invoke(host, updateNumber);
        }
    }
}
