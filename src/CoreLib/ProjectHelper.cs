using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.Controller;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// The trace-graph view model of a trace tab: one row (RegistryResolver) per hop of the route
    /// the collector reports for the focus window of the tab's GroupSet, with each hop's stats.
    /// DiskEventArgs feeds it hop and name events; DomainEditor draws its rows.
    /// </summary>
    public partial class ProjectHelper
    {
        /// <summary>
        /// Tolerance (ms) below which two latencies count as unchanged.
        /// </summary>
        public static float pw = 0.01f;

        private readonly object rowLock = new object();
        private readonly EmulatorSite site;
        private readonly MethodService colDefs;
        private readonly float scale;
        private List<RegistryResolver> rows = new List<RegistryResolver>();
        private ICollector collector;
        private DateTime graphTime = DateTime.MinValue;

        /// <param name="site">The tab whose Records (GroupSet) give the focus window.</param>
        /// <param name="colDefs">Column definitions whose stat definitions are requested.</param>
        /// <param name="collector">The collector, or null until CloneFile attaches one.</param>
        /// <param name="scale">Factor on the route's largest latency for the latency scale.</param>
        public ProjectHelper(EmulatorSite site, MethodService colDefs, ICollector collector, float scale)
        {
            this.site = site;
            this.colDefs = colDefs;
            this.collector = collector;
            this.scale = scale;
        }

        /// <summary>
        /// Raised with any failure while loading the graph; loading never throws to its caller.
        /// </summary>
        public event Action<Exception> AllocateSolution;

        public Func<IHost> GetTargetHost { get; set; }

        public Func<IHost, bool> HostHasTimegraph { get; set; }

        public GroupSet GraphTemporals => site.Records;

        public int RowCount
        {
            get
            {
                lock (rowLock)
                {
                    return rows.Count;
                }
            }
        }

        public float MaxRouteLatency { get; private set; }

        public bool FinalDestinationReached { get; private set; }

        public bool ZeroSamplesInSet { get; private set; } = true;

        /// <summary>
        /// A copy of the rows, first hop first.
        /// </summary>
        public List<RegistryResolver> PrintAddin()
        {
            lock (rowLock)
            {
                return rows.ToList();
            }
        }

        /// <summary>
        /// Attaches the collector the graph reads from; rows of a previous collector are dropped.
        /// </summary>
        public void CloneFile(ICollector newCollector)
        {
            ExtractTemplate();
            collector = newCollector;
        }

        /// <summary>
        /// Empties the graph.
        /// </summary>
        public void ExtractTemplate()
        {
            lock (rowLock)
            {
                rows = new List<RegistryResolver>();
            }

            MaxRouteLatency = 0f;
            FinalDestinationReached = false;
            ZeroSamplesInSet = true;
        }

        /// <summary>
        /// Lets go of the collector and the handlers.
        /// </summary>
        public void QuoteActivator()
        {
            collector = null;
            AllocateSolution = null;
            GetTargetHost = null;
            HostHasTimegraph = null;
        }

        /// <summary>
        /// Moves the graph to the focus window ending at focusTime and loads it.
        /// </summary>
        public void UnregisterDrive(DateTime focusTime)
        {
            graphTime = focusTime;
            RegisterPackage();
        }

        /// <summary>
        /// Loads the route and its stats for the focus window and updates the rows.
        /// </summary>
        public void RegisterPackage()
        {
            var source = collector;
            if (source == null)
            {
                return;
            }

            try
            {
                DateTime end = graphTime == DateTime.MinValue ? GraphTemporals.FocusRightTime : graphTime;
                DateTime start = end - GraphTemporals.FocusPeriod;
                IRouteHostStats routeStats = source.GetTraceStats(start, end, colDefs.StatDefs.CleanComponent());
                if (routeStats == null || routeStats.RouteHosts == null)
                {
                    ExtractTemplate();
                    return;
                }

                routeStats.SetStatDefs(colDefs.StatDefs);
                IHost[] hosts = source.GetHosts(routeStats.RouteHosts);
                var statsByHost = new Dictionary<int, IRouteHostStat>();
                foreach (var stat in routeStats.Stats ?? new IRouteHostStat[0])
                {
                    statsByHost[stat.HostID] = stat;
                }

                var newRows = new List<RegistryResolver>();
                List<RegistryResolver> oldRows = PrintAddin();
                for (int i = 0; i < hosts.Length; i++)
                {
                    int hop = i + 1;
                    RegistryResolver row = i < oldRows.Count ? oldRows[i] : new RegistryResolver(hop);
                    row.NavigateCondition(hop, i == hosts.Length - 1, hosts[i]);
                    row.Collector = source;
                    if (hosts[i] != null && statsByHost.TryGetValue(hosts[i].HostID, out IRouteHostStat hostStats))
                    {
                        row.ExtractTemplate(hostStats);
                    }

                    row.CleanComponent(hosts[i] != null && HostHasTimegraph != null && HostHasTimegraph(hosts[i]));
                    newRows.Add(row);
                }

                float max = 0f;
                bool zeroSamples = true;
                foreach (var row in newRows)
                {
                    if (!float.IsNaN(row.Maximum) && row.Maximum > max)
                    {
                        max = row.Maximum;
                    }

                    if (row.TotalPacketCount > 0)
                    {
                        zeroSamples = false;
                    }
                }

                max *= scale;
                foreach (var row in newRows)
                {
                    row.PrintAddin(max);
                    row.RegisterTextFile(zeroSamples);
                }

                IHost target = GetTargetHost?.Invoke();
                lock (rowLock)
                {
                    rows = newRows;
                }

                MaxRouteLatency = max;
                ZeroSamplesInSet = zeroSamples;
                FinalDestinationReached = target != null && hosts.Length > 0 && hosts[hosts.Length - 1] != null
                    && hosts[hosts.Length - 1].HostID == target.HostID;
            }
            catch (Exception ex)
            {
                AllocateSolution?.Invoke(ex);
            }
        }

        /// <summary>
        /// A hop result arrived: the graph reloads when the trace falls inside its window.
        /// </summary>
        public void HideSymbol(int hostID, DateTime traceDate, int[] routeHosts)
        {
            DateTime end = graphTime == DateTime.MinValue ? GraphTemporals.FocusRightTime : graphTime;
            if (traceDate > end)
            {
                graphTime = traceDate;
            }
            else if (traceDate < end - GraphTemporals.FocusPeriod)
            {
                return;
            }

            RegisterPackage();
        }

        /// <summary>
        /// A host's name was resolved: the rows showing it take the new names.
        /// </summary>
        public void InsertToolbar(int hostID, string aliasName, string hostName)
        {
            foreach (var row in PrintAddin())
            {
                if (row.Host != null && row.Host.HostID == hostID)
                {
                    row.NavigateCondition(aliasName, hostName);
                }
            }
        }

        /// <summary>
        /// Marks whether a host has an alert.
        /// </summary>
        public void IncreaseTextFile(int hostID, bool hasAlert)
        {
            foreach (var row in PrintAddin())
            {
                if (row.Host != null && row.Host.HostID == hostID)
                {
                    row.HasAlert = hasAlert;
                }
            }
        }

        /// <summary>
        /// The time graphs shown changed: each row's time-graph mark follows HostHasTimegraph.
        /// </summary>
        public void ToggleStore()
        {
            foreach (var row in PrintAddin())
            {
                row.CleanComponent(row.Host != null && HostHasTimegraph != null && HostHasTimegraph(row.Host));
            }
        }

        /// <summary>
        /// Adds a host to the graph as the row after the last one, unless a row shows it already.
        /// </summary>
        /// <returns>The host's ID.</returns>
        public int Join(IHost host)
        {
            lock (rowLock)
            {
                if (!rows.Any(row => row.Host != null && row.Host.HostID == host.HostID))
                {
                    var row = new RegistryResolver(rows.Count + 1);
                    row.NavigateCondition(rows.Count + 1, false, host);
                    row.Collector = collector;
                    row.CleanComponent(HostHasTimegraph != null && HostHasTimegraph(host));
                    rows.Add(row);
                }
            }

            return host.HostID;
        }
    }
}
