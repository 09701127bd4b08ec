using System.Collections.Generic;
using System.Linq;
using CoreLib;

namespace Seldevel.Model
{
    /// <summary>
    /// The hosts of one route by hop number, in hop order. The empty host may stand at many hops;
    /// any other host stands at one hop only.
    /// </summary>
    public class RouteHosts : SortedDictionary<ushort, ReferenceContext>
    {
        public RouteHosts()
        {
        }

        public RouteHosts(IDictionary<ushort, ReferenceContext> hosts) : base(hosts)
        {
        }

        public ushort LastHopNumber
        {
            get { return Count == 0 ? (ushort)0 : Keys.Last(); }
        }

        public ReferenceContext LastHost
        {
            get { return Count == 0 ? null : this[LastHopNumber]; }
        }

        /// <summary>
        /// Hosts that answered, that is every host but the empty one.
        /// </summary>
        public int ResponsiveHosts
        {
            get { return Values.Count(h => h != null && !h.IsSpecialEmptyHost); }
        }

        public bool HasHostAtHop(ushort hop)
        {
            return ContainsKey(hop);
        }

        public void Set(ushort hop, ReferenceContext host)
        {
            this[hop] = host;
        }

        public bool TryGetHost(ushort hop, out ReferenceContext host)
        {
            return TryGetValue(hop, out host);
        }

        public bool TryGetHopNumber(ReferenceContext host, out ushort hop)
        {
            foreach (var pair in this)
            {
                if (ReferenceEquals(pair.Value, host))
                {
                    hop = pair.Key;
                    return true;
                }
            }
            hop = 0;
            return false;
        }

        public RouteHosts Copy()
        {
            return new RouteHosts(this);
        }

        public IEnumerable<ReferenceContext> GetHosts()
        {
            return Values;
        }

        public int[] GetHostIDs()
        {
            return Values.Select(h => h.HostID).ToArray();
        }

        /// <summary>
        /// Removes the host from every hop except the given one.
        /// </summary>
        public void RemoveHostsNotAtHop(ReferenceContext host, ushort hop)
        {
            foreach (var key in this.Where(p => p.Key != hop && ReferenceEquals(p.Value, host)).Select(p => p.Key).ToList())
                Remove(key);
        }

        /// <summary>
        /// Drops every hop after the given one.
        /// </summary>
        public void ShortenToHop(ushort hop)
        {
            foreach (var key in Keys.Where(k => k > hop).ToList())
                Remove(key);
        }

        /// <summary>
        /// A host other than the empty one that stands at several hops is kept at its last hop only.
        /// </summary>
        public void FixDuplicateOrdering()
        {
            foreach (var host in Values.Where(h => h != null && !h.IsSpecialEmptyHost).Distinct().ToList())
            {
                ushort lastHop;
                var hops = this.Where(p => ReferenceEquals(p.Value, host)).Select(p => p.Key).ToList();
                if (hops.Count < 2)
                    continue;
                lastHop = hops.Max();
                RemoveHostsNotAtHop(host, lastHop);
            }
        }

        /// <summary>
        /// True when both hold the same host instances at the same hops.
        /// </summary>
        public bool HasSameHosts(RouteHosts other)
        {
            if (other == null || other.Count != Count)
                return false;
            foreach (var pair in this)
            {
                if (!other.TryGetValue(pair.Key, out ReferenceContext host) || !ReferenceEquals(host, pair.Value))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// True when every answering host of the other route stands at the same hop here with the
        /// same address.
        /// </summary>
        public bool Matches(RouteHosts other)
        {
            foreach (var pair in other)
            {
                if (pair.Value == null || pair.Value.IsSpecialEmptyHost)
                    continue;
                if (!TryGetValue(pair.Key, out ReferenceContext host) || host == null)
                    return false;
                if (!host.AllocateSolution(pair.Value.IPAddress))
                    return false;
            }
            return true;
        }
    }
}
