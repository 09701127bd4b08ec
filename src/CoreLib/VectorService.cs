/*
 * Sums latency samples per host ID across traces and turns the totals into per-hop arrays for a
 * route. UpdateOutline feeds a trace's latencies into GroupInfo totals, and AllocateSolution reads
 * them back in the order of the route's hosts. RegisterPackage zeroes every group but keeps it, so
 * the totals cover all traces fed in since the last reset.
 */
using System.Collections.Generic;
using System.Linq;

namespace CoreLib
{
    public class VectorService
    {
        readonly Dictionary<int, GroupInfo> hostGroups = new Dictionary<int, GroupInfo>();

        public VectorService() { }

        void AddLatency(int hostId, float latency)
        {
            GroupInfo a;
            if (!hostGroups.TryGetValue(hostId, out a))
            {
                a = new GroupInfo();
                hostGroups[hostId] = a;
            }

            // A value that LatencyValue.IsNegative rejects counts as measured. Lost and skipped
            // markers both add to lostCount, and any other value only makes sure the group exists.
            if (!LatencyValue.IsNegative(latency))
            {
                a.latencyCount += 1;
                a.latencySum += latency;
                return;
            }

            if (LatencyValue.IsLost(latency))
            {
                a.lostCount += 1;
                return;
            }

            if (LatencyValue.IsSkipped(latency))
            {
                a.lostCount += 1;
                return;
            }
        }

        internal void UpdateOutline(DirectoryHelper trace)
        {
            foreach(var hostLatency in trace.HostLatencies)
            {
                // Host key 0 and negative latencies are filtered out. Each remaining key indexes
                // the trace's route hosts to find the host ID.
                if (hostLatency.Value >= 0 && hostLatency.Key > 0)
                {
                    AddLatency(trace.NavigateCondition.Hosts[hostLatency.Key].HostID, hostLatency.Value);
                }
            }
        }

        /// <summary>
        /// The three arrays follow the order of route.Hosts, and the counts act as flags set at
        /// most once per slot. For example, a group with a sum of 30 over 3 samples gives an
        /// average of 10 and a latencyCounts value of 1. A host with no group gets not measured and
        /// a lostCounts value of 1.
        /// </summary>
        internal (float[] , short[] , short[] ) AllocateSolution(ContextEditor route)
        {
            var hostCount = route.Hosts.Count();

            var averageLatencies = ActivatorContext.NavigateCondition(hostCount);
            var latencyCounts = IconLayout.NavigateCondition(hostCount);
            var lostCounts = IconLayout.NavigateCondition(hostCount);
            int i = 0;
            foreach(var host in route.Hosts)
            {
                GroupInfo group;
                if (hostGroups.TryGetValue(host.Value.HostID, out group) )
                {
                    // A group emptied by RegisterPackage and not refilled reports not measured,
                    // and neither count is raised.
                    if (group.latencyCount == 0 && group.lostCount == 0)
                    {
                        //Invalid
                        averageLatencies[i] = LatencyValue.NotMeasured;
                    }
                    else if (group.latencyCount == 0)
                    {
                        //Only lost
                        lostCounts[i] += 1;
                        averageLatencies[i] = LatencyValue.Lost;
                    }
                    else
                    {
                        latencyCounts[i] += 1;
                        averageLatencies[i] = group.latencySum / group.latencyCount;
                    }
                }
                else
                {
                    averageLatencies[i] = LatencyValue.NotMeasured;
                    lostCounts[i] += 1;
                }
                i++;
            }
            return (averageLatencies, latencyCounts, lostCounts);
        }

        internal void RegisterPackage()
        {
            foreach (var group in hostGroups) { group.Value.Reset(); }
        }
    }

    public class GroupInfo
    {
        internal bool isReset = false;
        internal int latencyCount;
        internal float latencySum;
        internal int lostCount;

        public GroupInfo() { }

        internal void Reset()
        {
            isReset = true;
            latencyCount = 0;
            latencySum = 0;
            lostCount = 0;
        }
    }
}
