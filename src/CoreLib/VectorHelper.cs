/*
 * Keeps one DatabaseSet time graph per IHost in timeGraphs, and hostsByKey maps the string from
 * DatabaseSet.ClearSymbol(collectorId, hostId) back to that host so incoming traces can be routed
 * by ids. FindNode and UnregisterDrive create graphs through CloseDialog, which subscribes this
 * helper to each graph's events, and HideDatabase disposes and removes graphs; both paths raise
 * UpdateOutline. SelectGroup pushes one right edge and period to every graph and raises
 * NavigateCondition, with isUpdating stopping nested calls. GenerateStub feeds traces into the
 * matching graph, and EnableDirectory supplies each graph's latency scale from site.Appearance.
 * All six events add and remove handlers with a compare-and-swap loop instead of a lock.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;

namespace CoreLib
{
    public class VectorHelper
    {
        public delegate void Method(DateTime ViewLeftTime, DateTime ViewRightTime);
        public delegate void XmlFileStack(DateTime ViewLeftTime, DateTime ViewRightTime);
        public delegate int PcitureFactory(IHost host, string collectorID);

        /// <summary>
        /// Read every time a graph's jitter or route check runs; the default of 0 makes height
        /// divided by graph count 0, so those graphs show only when the hide height is 0 or less.
        /// </summary>
        public Func<int> GetControlHeight { get; set; } = () => 0;
        public Func<int> GetHeightFromSettings { get; set; } = () => 0;
        /// <summary>
        /// FindNode asks this before creating a graph; the default lets every host through.
        /// </summary>
        public HostFilter CanShowTimegraph { get; set; } = (host, id) => true;

        private Method? viewChanged;
        private Action<ActionInvoker>? timeGraphsChanged;
        public PcitureFactory? mc = null;
        private XmlFileStack? traceAdded;
        private DomainScope? exceptionThrown;
        private Action<string, int>? traceCollectorUpdated;
        private Action? cloneFile;

        /// <summary>
        /// Filled in CloseDialog only when the host's graph was newly added, and emptied entry by
        /// entry in HideDatabase using the graph's Key.
        /// </summary>
        ConcurrentDictionary<string, IHost> hostsByKey = new ConcurrentDictionary<string, IHost>();
        /// <summary>
        /// One graph per host: a second collector for the same host cannot add its own entry.
        /// </summary>
        ConcurrentDictionary<IHost, DatabaseSet> timeGraphs = new ConcurrentDictionary<IHost, DatabaseSet>();

        /// <summary>
        /// Passed into every new graph through QuoteActivator, so all graphs share one cache; Join
        /// resets it when the view period changes.
        /// </summary>
        ToolboxSet toolboxSet = new ToolboxSet();
        EmulatorSite site;

        private bool forSummary;
        /// <summary>
        /// Re-entrancy flag for BatchBuildServer and SelectGroup. If setting a graph's view leads
        /// back into SelectGroup through Join, the nested call returns at once instead of
        /// recursing.
        /// </summary>
        private bool isUpdating;

        LicenseStatusMode effectiveMode;
        /// <summary>
        /// allows for various modifications to effect behavior based on license
        /// </summary>
        public LicenseStatusMode EffectiveMode { get => effectiveMode; private set => effectiveMode = value; }
        IPingServer pingServer;

        ActionInvoker defaultInvoker = new ActionInvoker();

        public VectorHelper(IPingServer server, EmulatorSite emulatorSite, bool isSummary, LicenseStatusMode mode)
        {
            pingServer = server;
            site = emulatorSite;
            ForSummary = isSummary;
            EffectiveMode = mode;
        }

        /// <summary>
        /// Fires ViewLeftTime, ViewRightTime
        /// </summary>
        public event Method? NavigateCondition
        {
            // Reads the current handler list, builds the combined list, and swaps it in only if
            // the field still holds what was read; if another thread changed it meanwhile, the
            // loop retries with the newer value.
            add
            {
                Method? currentTimeGraph;
                Method? previousTimeGraph = viewChanged;
                do
                {
                    currentTimeGraph = previousTimeGraph;
                    Method? toolbar = currentTimeGraph + value;
                    previousTimeGraph = Interlocked.CompareExchange(ref viewChanged, toolbar, currentTimeGraph);
                }
                while (previousTimeGraph != currentTimeGraph);
            }

            remove
            {
                Method? currentTimeGraph;
                Method? previousTimeGraph = viewChanged;
                do
                {
                    currentTimeGraph = previousTimeGraph;
                    Method? toolbar = currentTimeGraph - value;
                    previousTimeGraph = Interlocked.CompareExchange(ref viewChanged, toolbar, currentTimeGraph);
                }
                while (previousTimeGraph != currentTimeGraph);
            }
        }

        /// <summary>
        /// Fires when a time graph is added or removed
        /// </summary>
        public event Action<ActionInvoker> UpdateOutline
        {
            add
            {
                Action<ActionInvoker> currentOutline;
                Action<ActionInvoker> previousOutline = timeGraphsChanged;
                do
                {
                    currentOutline = previousOutline;
                    // The combined list goes through OptionsResolver.NavigateCondition before the
                    // swap, but the comparison is still against the field value read before that
                    // call.
                    Action<ActionInvoker> update = OptionsResolver.NavigateCondition(currentOutline + value);
                    previousOutline = Interlocked.CompareExchange(ref timeGraphsChanged, update, currentOutline);
                }
                while (previousOutline != currentOutline);
            }

            remove
            {
                Action<ActionInvoker> currentOutline;
                Action<ActionInvoker> previousOutline = timeGraphsChanged;
                do
                {
                    currentOutline = previousOutline;
                    Action<ActionInvoker> update = OptionsResolver.NavigateCondition(currentOutline - value);
                    previousOutline = Interlocked.CompareExchange(ref timeGraphsChanged, update, currentOutline);
                }
                while (previousOutline != currentOutline);
            }
        }

        /// <summary>
        /// Fires when TraceArgs is added
        /// </summary>
        public event XmlFileStack? AllocateSolution
        {
            add
            {
                XmlFileStack? currentTrace;
                XmlFileStack? previousTrace = traceAdded;
                do
                {
                    currentTrace = previousTrace;
                    XmlFileStack? newForeground = currentTrace + value;
                    previousTrace = Interlocked.CompareExchange(ref traceAdded, newForeground, currentTrace);
                }
                while (previousTrace != currentTrace);
            }

            remove
            {
                XmlFileStack? currentTrace;
                XmlFileStack? previousTrace = traceAdded;
                do
                {
                    currentTrace = previousTrace;
                    XmlFileStack? newForeground = currentTrace - value;
                    previousTrace = Interlocked.CompareExchange(ref traceAdded, newForeground, currentTrace);
                }
                while (previousTrace != currentTrace);
            }
        }

        /// <summary>
        /// Fires exceptions encountered
        /// </summary>
        public event DomainScope? RegisterPackage
        {
            add
            {
                DomainScope? currentException;
                DomainScope? previousException = exceptionThrown;
                do
                {
                    currentException = previousException;
                    DomainScope? newTrace = ControlInvoker.NavigateCondition(currentException + value);
                    previousException = Interlocked.CompareExchange(ref exceptionThrown, newTrace, currentException);
                }
                while (previousException != currentException);
            }

            remove
            {
                DomainScope? currentException;
                DomainScope? previousException = exceptionThrown;
                do
                {
                    currentException = previousException;
                    DomainScope? newTrace = ControlInvoker.NavigateCondition(currentException - value);
                    previousException = Interlocked.CompareExchange(ref exceptionThrown, newTrace, currentException);
                }
                while (previousException != currentException);
            }
        }

        /// <summary>
        /// Fires string collectorID
        /// </summary>
        public event Action<string, int>? ExtractTemplate
        {
            add
            {
                Action<string, int>? currentAggTest;
                Action<string, int>? previousAggTest = traceCollectorUpdated;
                do
                {
                    currentAggTest = previousAggTest;
                    Action<string, int>? newAnaylzeResult = PathStack.NavigateCondition(currentAggTest + value);
                    previousAggTest = Interlocked.CompareExchange(ref traceCollectorUpdated, newAnaylzeResult, currentAggTest);
                }
                while (previousAggTest != currentAggTest);
            }

            remove
            {
                Action<string, int>? currentAggTest;
                Action<string, int>? previousAggTest = traceCollectorUpdated;
                do
                {
                    currentAggTest = previousAggTest;
                    Action<string, int>? newAnaylzeResult = PathStack.NavigateCondition(currentAggTest - value);
                    previousAggTest = Interlocked.CompareExchange(ref traceCollectorUpdated, newAnaylzeResult, currentAggTest);
                }
                while (previousAggTest != currentAggTest);
            }
        }

        public event Action? CloneFile
        {
            add
            {
                Action? currentAggTestFolder;
                Action? previousAggTestFolder = cloneFile;
                do
                {
                    currentAggTestFolder = previousAggTestFolder;
                    Action? newAnaylzeResultFolder = TextFileTree.NavigateCondition(currentAggTestFolder + value);
                    previousAggTestFolder = Interlocked.CompareExchange(ref cloneFile, newAnaylzeResultFolder, currentAggTestFolder);
                }
                while (previousAggTestFolder != currentAggTestFolder);
            }

            remove
            {
                Action? currentAggTestFolder;
                Action? previousAggTestFolder = cloneFile;
                do
                {
                    currentAggTestFolder = previousAggTestFolder;
                    Action? newAnaylzeResultFolder = TextFileTree.NavigateCondition(currentAggTestFolder - value);
                    previousAggTestFolder = Interlocked.CompareExchange(ref cloneFile, newAnaylzeResultFolder, currentAggTestFolder);
                }
                while (previousAggTestFolder != currentAggTestFolder);
            }
        }

        /// <summary>
        /// Number of hosts with a graph; CloseDialog also divides control height by this plus one.
        /// </summary>
        public int Count => timeGraphs.Count;

        public bool ForSummary { get => forSummary; private set => forSummary = value; }
        /// <summary>
        /// Last shared scale returned in automatic mode; a change in it makes EnableDirectory call
        /// UnregisterDrive on the other graphs.
        /// </summary>
        private float lastMaxLatency;

        public void PrintAddin()
        {
            foreach (var span in timeGraphs)
            {
                span.Value.IncreaseReference();
            }
        }

        /// <summary>
        /// Same as CleanComponent: disposes and drops every graph.
        /// </summary>
        public void RegisterTextFile()
        {
            CleanComponent();
        }

        /// <summary>
        /// Builds and registers a graph for host and collectorId. Returns null without storing
        /// anything when the ping server knows no such collector. Jitter and route graphs are
        /// decided by lambdas evaluated on each check: with a control height of 600 and two graphs
        /// already present, 600 / 3 = 200 in integer division, so jitter shows only if
        /// JitterHideHeight is at most 200 and the license mode is Professional. Route graphs also
        /// need ForSummary to be false.
        /// </summary>
        private DatabaseSet CloseDialog(IHost host, string collectorId)
        {
            DatabaseSet timegraph = new DatabaseSet
            {
                IsJitterEnabled = () => EffectiveMode == LicenseStatusMode.Professional && site.Appearance.ShowJitterGraphs && GetControlHeight() / (timeGraphs.Count + 1) >= site.Appearance.JitterHideHeight,
                IsRouteGraphEnabled = () => EffectiveMode == LicenseStatusMode.Professional && site.Appearance.ShowRouteGraph && GetControlHeight() / (timeGraphs.Count + 1) >= site.Appearance.RouteHideHeight && ForSummary == false,
                MaxLatencyProvider = EnableDirectory,
            };
            var collector = pingServer.GetCollectorByID(collectorId);
            if (collector == null)
                return null;
            // Hands the graph the shared toolboxSet and site.Records, so its cache and live-scroll
            // state are the ones this helper also changes.
            timegraph.QuoteActivator(collector, host, toolboxSet, site.Records, EffectiveMode);
            var height = mc?.Invoke(host, collectorId) ?? 0;
            // Graph exceptions are re-raised through RegisterPackage, a view change in one graph
            // drives Join, EnableDirectory removes the graph, and AllocateSolution is re-raised as
            // ExtractTemplate with the graph's collector and host ids.
            timegraph.NavigateCondition += InsertToolbar;
            timegraph.HopNumber = height;
            timegraph.ExtractTemplate += Join;
            timegraph.EnableDirectory += IncreaseTextFile;
            timegraph.AllocateSolution += () => traceCollectorUpdated?.Invoke(timegraph.Collector.CollectorID, timegraph.Host.HostID);
            // Adding a graph also recomputes HopNumber for every existing graph through the same
            // delegate. ProjectInfo.captionInstance stands in for the collector id when a graph or
            // its collector is null, a result of 0 leaves HopNumber unchanged, and an exception is
            // reported through RegisterPackage without stopping the loop.
            if (mc != null)
            {
                foreach (var item in timeGraphs)
                {
                    try
                    {
                        PcitureFactory factory = mc;
                        IHost itemHost = item.Key;
                        DatabaseSet value = item.Value;
                        string itemCollectorId;
                        if (value == null)
                            itemCollectorId = ProjectInfo.captionInstance;
                        else
                        {
                            ICollector itemCollector = value.Collector;
                            if (itemCollector == null)
                                itemCollectorId = ProjectInfo.captionInstance;
                            else
                                itemCollectorId = itemCollector.CollectorID;
                        }
                        int hopNumber = factory(itemHost, itemCollectorId);
                        if (hopNumber != 0)
                            item.Value.HopNumber = hopNumber;
                    }
                    catch (Exception ex)
                    {
                        exceptionThrown?.Invoke(ex);
                    }
                }
            }
            // If the host already had a graph, TryAdd fails and hostsByKey is not touched, yet the
            // event below still fires and the new graph is returned.
            if (timeGraphs.TryAdd(host, timegraph))
                hostsByKey.TryAdd(DatabaseSet.ClearSymbol(collectorId, host.HostID), host);
            timeGraphsChanged?.Invoke(new ActionInvoker { NewTimeGraphVM = timegraph, CollectorID = collectorId, HostID = host.HostID, TimegraphAdded = true });
            return timegraph;
        }

        /// <summary>
        /// Gives a graph its latency scale. When ScaleSampleTimesMS is -2 and ForSummary is false,
        /// all graphs share one scale: graphs are ordered by HopNumber descending, and the first
        /// with a positive MaxLatency wins. For example, graphs with HopNumber 5 and MaxLatency 0,
        /// and HopNumber 3 and MaxLatency 40, give 40. A positive ScaleSampleTimesMS is used as a
        /// fixed scale. Otherwise the graph's own MaxLatency is used. Every branch falls back to 10
        /// when no positive value is found.
        /// </summary>
        public float EnableDirectory(DatabaseSet timeGraph)
        {
            if (!(site is null) && site.Appearance.ScaleSampleTimesMS == -2 && !ForSummary)
            {
                float num = 0f;

                using var enumerator = timeGraphs.Values.OrderByDescending((DatabaseSet x) => x.HopNumber).GetEnumerator();
                while (enumerator.MoveNext())
                {
                    var current = enumerator.Current;
                    if (current.MaxLatency > 0)
                    {
                        num = current.MaxLatency;
                        break;
                    }
                }
                if (num <= 0f)
                    num = 10f;
                // When the shared scale moves, UnregisterDrive is called on every other graph; the
                // asking graph is skipped.
                if (lastMaxLatency != num)
                {
                    lastMaxLatency = num;
                    using var enumerator2 = timeGraphs.Values.Where((DatabaseSet x) => x != timeGraph).OrderByDescending((DatabaseSet x) => x.HopNumber).GetEnumerator();
                    while (enumerator2.MoveNext())
                    {
                        enumerator2.Current.UnregisterDrive();
                    }
                }

                return num;
            }
            if (!(site is null) && site.Appearance.ScaleSampleTimesMS > 0)
                return (float)site.Appearance.ScaleSampleTimesMS;
            var f = timeGraph.MaxLatency;
            if (f > 0)
                return f;
            return 10f;
        }

        /// <summary>
        /// Runs from a graph's own EnableDirectory event and removes that graph's host through
        /// HideDatabase.
        /// </summary>
        private void IncreaseTextFile(DatabaseSet timeGraph)
        {
            HideDatabase(timeGraph.Host);
        }

        private void InsertToolbar(Exception exception)
        {
            if (exceptionThrown != null)
                exceptionThrown(exception);
        }

        /// <summary>
        /// Sets one ViewPeriod on all graphs; it does nothing while SelectGroup or another batch is
        /// running.
        /// </summary>
        public void BatchBuildServer(TimeSpan period)
        {
            if (isUpdating)
                return;
            isUpdating = true;
            try
            {
                foreach (var span in timeGraphs)
                {
                    span.Value.ViewPeriod = period;
                }
            }
            finally
            {
                isUpdating = false;
            }
        }

        /// <summary>
        /// Disposes each graph before clearing the map, so no graph leaves the map undisposed.
        /// </summary>
        public void CleanComponent()
        {
            foreach (var span in timeGraphs)
            {
                span.Value.Dispose();
            }
            timeGraphs.Clear();
        }

        /// <summary>
        /// Calls the parameterless SelectGroup on each graph, not this class's overloads.
        /// </summary>
        public void ToggleStore()
        {
            foreach (var span in timeGraphs)
            {
                span.Value.SelectGroup();
            }
        }

        /// <summary>
        /// A zero period makes the overload below keep the first graph's current ViewPeriod.
        /// </summary>
        public void SelectGroup(DatabaseSet source, DateTime rightTime)
        {
            SelectGroup(source, rightTime, TimeSpan.Zero);
        }

        /// <summary>
        /// Moves every graph to one view. site.Records keeps rightTime only when not live
        /// scrolling, and it keeps period as passed, even when that is zero. The event gets
        /// rightTime and the period that was finally settled, not each graph's own right edge.
        /// </summary>
        public void SelectGroup(DatabaseSet source, DateTime rightTime, TimeSpan period)
        {
            if (this.isUpdating)
                return;
            this.isUpdating = true;
            if (!site.Records.IsLiveScrolling)
                site.Records.TimeGraphRightTime = rightTime;
            site.Records.TimeGraphPeriod = period;
            try
            {
                foreach (var timegraph in timeGraphs)
                {
                    // While live scrolling, each graph pins its right edge to its newest sample,
                    // or to rightTime if it has none yet.
                    if (site.Records.IsLiveScrolling)
                    {
                        if (timegraph.Value.MostRecentTime != DateTime.MinValue)
                            timegraph.Value.ViewRightTime = timegraph.Value.MostRecentTime;
                        else
                            timegraph.Value.ViewRightTime = rightTime;
                    }
                    else
                    {

                        // Uses the later of rightTime and the graph's newest sample: with a newest
                        // sample at 12:00, a rightTime of 11:00 gives 12:00, and 13:00 gives
                        // 13:00. A graph with no samples takes rightTime.
                        if (!(rightTime <= timegraph.Value.MostRecentTime) || !(timegraph.Value.MostRecentTime != DateTime.MinValue))
                            timegraph.Value.ViewRightTime = rightTime;
                        else
                            timegraph.Value.ViewRightTime = timegraph.Value.MostRecentTime;
                    }

                    // A zero or negative period is replaced by the first graph's ViewPeriod, which
                    // then applies to every later graph and to the event. With no graphs it stays
                    // zero, and the event gets (rightTime, rightTime).
                    if (period <= TimeSpan.Zero)
                        period = timegraph.Value.ViewPeriod;
                    timegraph.Value.ViewPeriod = period;
                }
                if (viewChanged != null)
                    viewChanged(rightTime - period, rightTime);
            }
            finally
            {
                this.isUpdating = false;
            }
        }

        /// <summary>
        /// Handler for a graph's ExtractTemplate. When the graph has both a newest sample and a
        /// right edge, live scrolling turns on exactly when the right edge is at or past that
        /// sample. Setting ForTimeSpan before the sync resets the shared cache if the period
        /// differs.
        /// </summary>
        private void Join(DatabaseSet source, DateTime rightTime, TimeSpan period)
        {
            if (source.MostRecentTime != DateTime.MinValue)
                if (source.ViewRightTime != DateTime.MinValue)
                    site.Records.IsLiveScrolling = source.ViewRightTime >= source.MostRecentTime;
            toolboxSet.ForTimeSpan = period;
            SelectGroup(source, rightTime, period);
        }

        /// <summary>
        /// Returns null when no graph was registered under that collector and host pair.
        /// </summary>
        private IHost HideSymbol(string collectorId, int hostId)
        {
            string key = DatabaseSet.ClearSymbol(collectorId, hostId);
            this.hostsByKey.TryGetValue(key, out IHost timegraph);
            return timegraph;
        }

        /// <summary>
        /// Toggles a host: removes its graph if present, otherwise shows one through FindNode,
        /// discarding the result.
        /// </summary>
        public void UnregisterDrive(IHost host, string collectorId)
        {
            if (timeGraphs.ContainsKey(host))
            {
                HideDatabase(host);
                return;
            }
            FindNode(host, collectorId);
        }

        /// <summary>
        /// An existing graph is highlighted and returned without a collector check, so a host's
        /// graph is found whatever collectorId is passed. A new graph is created only if
        /// CanShowTimegraph allows it; null means it was refused or the collector is unknown.
        /// </summary>
        public DatabaseSet FindNode(IHost host, string collectorId)
        {
            if (timeGraphs.TryGetValue(host, out DatabaseSet timegraph))
            {
                timegraph.IsHighlighted = true;
                return timegraph;
            }
            if (CanShowTimegraph(host, collectorId))
                return CloseDialog(host, collectorId);
            return null;
        }

        /// <summary>
        /// Returns whichever graph enumeration yields first, or null when there are none.
        /// </summary>
        public DatabaseSet ClearSymbol()
        {
            foreach (var pair in timeGraphs)
            {
                return pair.Value;
            }
            return null;
        }

        public DatabaseSet DeleteActivity(IHost host)
        {
            DatabaseSet timegraph;
            if (!timeGraphs.TryGetValue(host, out timegraph))
                timegraph = null;
            return timegraph;
        }

        /// <summary>
        /// Linear scan matching both ids; null when none match.
        /// </summary>
        public DatabaseSet DeleteActivity(int hostId, string collectorId)
        {
            return timeGraphs.Values.FirstOrDefault(d => d.Host.HostID == hostId && d.Collector.CollectorID == collectorId);
        }

        public bool QuoteActivator(IHost host)
        {
            if (host is null)
                return false;
            return timeGraphs.ContainsKey(host);
        }

        public bool QuoteActivator(int hostId, string collectorId)
        {
            return timeGraphs.Any(x => x.Value.Host.HostID == hostId && x.Value.Collector.CollectorID == collectorId);
        }

        /// <summary>
        /// FirstOrDefault on pairs yields a default pair with a null Key when nothing matches,
        /// which the null check below relies on.
        /// </summary>
        public void HideDatabase(int hostId, string collectorId)
        {
            var d = timeGraphs.FirstOrDefault(x => x.Key.HostID == hostId && x.Value.Collector.CollectorID == collectorId);
            if (d.Key != null)
            {
                HideDatabase(d.Key);
            }
        }

        /// <summary>
        /// Disposes the graph before removing it, then drops its hostsByKey entry and raises
        /// UpdateOutline with TimegraphAdded false. Unknown hosts are ignored.
        /// </summary>
        public void HideDatabase(IHost host)
        {
            if (timeGraphs.ContainsKey(host))
            {
                timeGraphs[host].Dispose();
                timeGraphs.TryRemove(host, out DatabaseSet value);
                hostsByKey.TryRemove(value.Key, out IHost removedHost);
                timeGraphsChanged?.Invoke(new ActionInvoker { TimegraphAdded = false, HostID = host.HostID, CollectorID = value.Collector.CollectorID });
            }
        }

        /// <summary>
        /// A new list filled from each graph's Host, so later changes to the map do not change it.
        /// </summary>
        public List<IHost> DisposeToolbar()
        {
            List<IHost> capacity = new List<IHost>();
            foreach (var span in timeGraphs)
            {
                capacity.Add(span.Value.Host);
            }
            return capacity;
        }

        public ICollection<DatabaseSet> PrintMemory()
        {
            return timeGraphs.Values;
        }

        public bool HasTimeGraphs => timeGraphs.Count > 0;

        /// <summary>
        /// Routes a trace to its graph through hostsByKey; traces for unknown pairs or for hosts
        /// without a graph are dropped. When live is false or live scrolling is off, the trace can
        /// only advance MostRecentTime.
        /// </summary>
        public void GenerateStub(ITraceEventArgs trace, bool live = true)
        {
            DatabaseSet timegraph;
            IHost host = HideSymbol(trace.CollectorID, trace.HostID);
            if (host == null)
                return;
            if (!timeGraphs.TryGetValue(host, out timegraph))
                return;
            if (live && site.Records.IsLiveScrolling)
            {
                // The first trace fills in HopNumber if it is still 0.
                if (timegraph.HopNumber == 0)
                    timegraph.HopNumber = trace.HopNumber;
                // RemoveClient runs for every live trace before the date check. Its result matters
                // only when the trace is not newer than the graph's newest sample.
                bool value = timegraph.RemoveClient(Utils.SolutionManagerBitmapScope.UpdateOutline(trace.TraceDate, timegraph.TicksPerPoint - trace.TraceInterval.Ticks));
                // A newer trace moves the newest sample and right edge forward and raises
                // AllocateSolution with the graph's view window.
                if (trace.TraceDate > timegraph.MostRecentTime)
                {
                    timegraph.HopNumber = trace.HopNumber;
                    timegraph.MostRecentTime = trace.TraceDate;
                    timegraph.ViewRightTime = timegraph.MostRecentTime;
                    traceAdded?.Invoke(timegraph.ViewLeftTime, timegraph.ViewRightTime);
                    return;
                }
                else if (value)
                {
                    timegraph.ReplaceStub();
                }
                return;
            }
            if (trace.TraceDate > timegraph.MostRecentTime)
                timegraph.MostRecentTime = trace.TraceDate;
        }
    }
}
