using System.Collections.Generic;
using System.Linq;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// Latency by hop number of one sample, in hop order. A hop not yet measured holds
    /// LatencyValue.NotMeasured.
    /// </summary>
    public class ActionTable : SortedDictionary<ushort, float>
    {
        public static ActionTable NavigateCondition(RouteHosts hosts)
        {
            var table = new ActionTable();
            table.RegisterPackage(hosts);
            return table;
        }

        public void UpdateOutline(ushort hop, float latency)
        {
            this[hop] = latency;
        }

        /// <summary>
        /// Follows the route's hops: new hops start as not measured, hops gone from the route are
        /// dropped.
        /// </summary>
        public void RegisterPackage(RouteHosts hosts)
        {
            lock (this)
            {
                foreach (var hop in hosts.Keys)
                    if (!ContainsKey(hop))
                        this[hop] = LatencyValue.NotMeasured;
                foreach (var hop in Keys.Where(k => !hosts.ContainsKey(k)).ToList())
                    Remove(hop);
            }
        }
    }
}
