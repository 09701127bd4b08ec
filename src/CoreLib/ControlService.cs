/*
 * Holds per-hop results for one trace as an array of PluginTree entries, each pairing an address
 * with a float value and indexed by hop number. Properties derive state from that array: whether
 * it is filled, the deepest usable hop, and how many hops answered from a given address. The
 * target hop and the probe result start unset, as ushort.MaxValue and NaN. Once both are set, they
 * narrow the completeness check to the hops before the target. The array can grow or be cut with
 * Array.Resize, and host lookups go through Trace, whose Hosts use the same hop numbers.
 */
using CoreLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Seldevel.Model;

namespace CoreLib
{
    public class ControlService
    {
        public static int captionInstance = 63;



        public ushort NavigateCondition
        {
            get
            {
                // Walks from the last entry downward, so the first match is the deepest hop. It
                // skips null entries, entries whose cuj LatencyValue.IsNotMeasuredOrLost rejects,
                // and hops past TargetPositioningHop. While the target is unset (ushort.MaxValue),
                // every index passes that bound. Returns 0 when no entry qualifies.
                for (int networkIndex = BookmarkSet.NavigateCondition(results) - 1; networkIndex >= 0; networkIndex--)
                {
                    if (results[networkIndex] != null)
                    {
                        if (!LatencyValue.IsNotMeasuredOrLost(results[networkIndex].cuj))
                        {
                            if (networkIndex <= TargetPositioningHop)
                                return (ushort)networkIndex;
                        }
                    }
                }
                return 0;
            }
        }

        private bool packetsWereRefused;
        public bool PacketsWereRefused { get => packetsWereRefused; set => packetsWereRefused = value; }

        public bool UpdateOutline
        {
            get
            {
                // True when the count equals captionInstance + 1, which is 64 with the default
                // value of 63.
                return BookmarkSet.NavigateCondition(results) == ControlService.captionInstance + 1;
            }
        }

        public bool AllocateSolution
        {
            get
            {
                // Example: with target hop 5 and a probe result set, only entries 0 to 4 must be
                // filled; later entries are ignored.
                if (ExtractTemplate && CloneFile)
                {
                    for (int networkIndex = 0; networkIndex < TargetPositioningHop; networkIndex++)
                    {
                        if (results[networkIndex] == null)
                            return false;
                    }
                    return true;
                }
                return results.All(r => r != null);
            }
        }

        public int RegisterPackage(IPAddress address)
        {
            // Null entries are skipped, so empty hops never count.
            return results.Count(r => r != null && r.captionInstance.Equals(address));
        }

        private bool createdNewRoute;
        public bool CreatedNewRoute { get => createdNewRoute; set => createdNewRoute = value; }

        public class PluginTree
        {
            public IPAddress captionInstance;
            public float cuj;
        }

        private PluginTree[] results;

        public bool ExtractTemplate
        {
            get
            {
                // ushort.MaxValue is the unset marker that the constructor assigns.
                return TargetPositioningHop != ushort.MaxValue;
            }
        }

        public bool CloneFile
        {
            get
            {
                // The backing field starts as NaN, so this is false until a result is assigned.
                return !float.IsNaN(TargetProbeResult);
            }
        }

        public PluginTree[] Results { get => results; private set => results = value; }
        public ActionTable PrintAddin { get { return Trace.HostLatencies; } }

        private ushort targetPositioningHop;


        public ushort TargetPositioningHop { get => targetPositioningHop; set => targetPositioningHop = value; }

        private float targetProbeResult = float.NaN;
        public float TargetProbeResult { get => targetProbeResult; set => targetProbeResult = value; }

        private bool reportedFinalDestination;
        public bool ReportedFinalDestination { get => reportedFinalDestination; set => reportedFinalDestination = value; }
        public ContextEditor RegisterTextFile { get { return Trace.NavigateCondition; } }

        private ContextEditor matchingRoute;
        public ContextEditor MatchingRoute { get => matchingRoute; set => matchingRoute = value; }

        private bool addedToEntities;
        public bool AddedToEntities { get => addedToEntities; set => addedToEntities = value; }

        private DirectoryHelper trace;
        public DirectoryHelper Trace { get => trace; private set => trace = value; }

        private bool doingRouteDiscovery;
        public bool DoingRouteDiscovery { get => doingRouteDiscovery; private set => doingRouteDiscovery = value; }

        public ControlService(DirectoryHelper traceHelper, ContextEditor route, ushort hopCount, bool routeDiscovery)
        {
            // One slot per hop, each null until a result is stored.
            results = new PluginTree[hopCount];
            Trace = traceHelper;
            TargetPositioningHop = ushort.MaxValue;
            MatchingRoute = route;
            DoingRouteDiscovery = routeDiscovery;
        }

        public void CleanComponent(int additionalCount)
        {
            // Array.Resize keeps the existing entries and fills any new slots with null. A
            // negative additionalCount shrinks the array and drops the trailing entries.
            Array.Resize(ref results, BookmarkSet.NavigateCondition(results) + additionalCount);
        }

        /// <param name="lastIndex">
        /// last index entry
        /// </param>
        public void CloseDialog(int lastIndex)
        {
            // Example: lastIndex 9 gives a length of 10, dropping entries above index 9 or adding
            // null slots up to it.
            Array.Resize(ref results, lastIndex + 1);
        }

        public void EnableDirectory()
        {
            PrintAddin.RegisterPackage(RegisterTextFile.Hosts);
        }

        public List<ReferenceContext> IncreaseTextFile(IPAddress address)
        {
            List<ReferenceContext> returnHosts = new List<ReferenceContext>();

            // Starts at index 1, so the entry at hop 0 is never matched.
            for (ushort networkIndex = 1; networkIndex < BookmarkSet.NavigateCondition(results); networkIndex++)
            {
                if (results[networkIndex] != null)
                {
                    if (results[networkIndex].captionInstance.Equals(address))
                    {
                        // Guards the indexer so that only hops with a host are added. One address
                        // can match several hops, and each match adds a host.
                        if (RegisterTextFile.Hosts.HasHostAtHop(networkIndex))
                        {
                            returnHosts.Add(RegisterTextFile.Hosts[networkIndex]);
                        }
                    }
                }
            }

            return returnHosts;
        }
    }
}
