/*
 * Keeps StubEditor rows for the collectors and hosts of an ISummary, keeps them in step with the
 * summary's host, status, configuration and trace events, and refreshes their statistics in the
 * background. Summary and Records events either patch rows directly or put row keys into
 * pendingServers and set updateSignal. The long-running loop started by DeleteActivity waits on
 * that signal and calls Uncheck, which fetches trace stats, updates rows, recomputes the shared
 * maximum and reapplies the current sort. Row changes are raised through the Join event; once
 * QuoteActivator has run, they are queued in syncQueue and drained on the caller-supplied render
 * queue, one drain at a time. QuoteActivator and DeleteActivity may each be called once, and
 * Dispose cancels and wakes the loop before disposing the summary.
 */
#pragma warning disable 67

using MagHubShared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Utils;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;

namespace CoreLib
{
    public class AssistantStack : EmulatorSite
    {
        /// <summary>
        /// Callers pass a function that runs the given action on their render queue; QuoteActivator
        /// stores it, and it is used to run CopyTreeNode and HostIPChanged notifications.
        /// </summary>
        public delegate void PaneQueue(System.Action scheduleActionInRenderQueue);
        /// <summary>
        /// Handler for one row change; it is invoked only from actions scheduled through the
        /// PaneQueue.
        /// </summary>
        public delegate void DatabaseLayout(SummaryChange summaryItemChange);
        /// <summary>
        /// Signature of the Join event, which carries each row change with its SummaryChangeType.
        /// </summary>
        public delegate void ToolboxQueue(SummaryChange itemChange);

        //===============================================================================

        private const int Idle = 0;
        /// <summary>
        /// Idle and Busy are the two values of renderState; HideDatabase moves it from Idle to Busy
        /// with CompareExchange and CopyTreeNode moves it back, so at most one drain is scheduled
        /// at a time.
        /// </summary>
        private const int Busy = 1;

        /// <summary>
        /// Starts as the summary's ConfigurationID, is returned by UpdateOutline and is replaced by
        /// AllocateSolution.
        /// </summary>
        private string SessionID;

        /// <summary>
        /// Cancelled only by Dispose; OrderMethod and Uncheck poll it so the background loop ends
        /// and a pass in progress stops early.
        /// </summary>
        private System.Threading.CancellationTokenSource cancellationToken =
            new System.Threading.CancellationTokenSource();

        /// <summary>
        /// Stays null until QuoteActivator runs; holds row changes waiting for the render-queue
        /// drain in CopyTreeNode.
        /// </summary>
        private System.Collections.Concurrent.ConcurrentQueue<SummaryChange> syncQueue;

        /// <summary>
        /// Raised by PrintEmulator with this instance when _graphs.BatchBuildServer reports true
        /// after a sort. The accessors combine or remove the handler in a CompareExchange retry
        /// loop, so concurrent subscribers do not overwrite each other's handlers; the same pattern
        /// backs every custom event in this class.
        /// </summary>
        public event ActivatorConverter InsertToolbar
        {
            add
            {
                var oldHandler = LayeringContext;
                ActivatorConverter assumed;
                do
                {
                    assumed = oldHandler;
                    var newHandler = (ActivatorConverter)Delegate.Combine(assumed, value);
                    // If another thread changed the field since it was read, CompareExchange
                    // returns that newer value and the loop retries against it.
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref LayeringContext, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                var oldHandler = LayeringContext;
                ActivatorConverter assumed;
                do
                {
                    assumed = oldHandler;
                    var newHandler = (ActivatorConverter)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref LayeringContext, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        /// <summary>
        /// Returns the largest Maximum at index 0 of the first stat of every row's stats for the
        /// focus window, or 0 when there are no rows or no usable values. Rows whose stats query
        /// returns null are skipped; for example maxima 3.5, NaN and 7 give 7.
        /// </summary>
        public float ClearWindow()
        {
            float maxMax = 0f;
            foreach (var server in BatchBuildServer())
            {
                // Only the collector's own target host is queried here, not the row's host.
                var traceStats = server.Collector.GetTraceStatsByHostIDs(new[] { server.Collector.TargetHost.HostID }, Records.FocusLeftTime, Records.FocusRightTime, ColDefs.StatDefs.CleanComponent());
                if (traceStats == null) {
                    continue;
                }
                traceStats.SetStatDefs(ColDefs.StatDefs);
                var stats = traceStats.Stats[0];
                // NaN is filtered out because Math.Max returns NaN when either argument is NaN,
                // which would spoil the running maximum for every later row.
                if (!Single.IsNaN(stats.StatDefs.Maximum[stats, 0])) {
                    maxMax = Math.Max(stats.StatDefs.Maximum[stats, 0], maxMax);
                }
            }

            return maxMax;
        }

        public override string UpdateOutline()
        {
            return SessionID;
        }

        /// <summary>
        /// async void, so callers cannot await it or observe failures. The new name is stored
        /// locally before the summary call, so SessionID changes even when SetConfigIDAsync fails;
        /// cancellation is ignored and other errors go to IncreaseTextFile.
        /// </summary>
        public override async void AllocateSolution(string newName)
        {
            try
            {
                this.SessionID = newName;

                await summary.SetConfigIDAsync(newName).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                IncreaseTextFile(e);
            }
        }

        public override TimeSpan RegisterPackage()
        {
            return _activityTime;
        }

        public override void ExtractTemplate(TimeSpan value)
        {
            _activityTime = value;
        }



        /// <summary>
        /// Backed by syncHandler and raised by ShowStore and SaveActivity once per affected row;
        /// QuoteActivator subscribes HideDatabase so the changes reach the render queue.
        /// </summary>
        public event ToolboxQueue Join
        {
            add
            {
                var oldHandler = syncHandler;
                ToolboxQueue assumed;
                do
                {
                    assumed = oldHandler;
                    var newHandler = (ToolboxQueue)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref syncHandler, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                var oldHandler = syncHandler;
                ToolboxQueue assumed;
                do
                {
                    assumed = oldHandler;
                    var newHandler = (ToolboxQueue)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref syncHandler, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        /// <summary>
        /// Backed by updateQueueChange; EnablePage forwards the summary's old and new names to it.
        /// </summary>
        public event SummaryRenamedHandler HideSymbol
        {
            add
            {
                var oldHandler = updateQueueChange;
                SummaryRenamedHandler assumed;
                do
                {
                    assumed = oldHandler;
                    var newHandler = (SummaryRenamedHandler)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref updateQueueChange, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                var oldHandler = updateQueueChange;
                SummaryRenamedHandler assumed;
                do
                {
                    assumed = oldHandler;
                    var newHandler = (SummaryRenamedHandler)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref updateQueueChange, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }


        /// <summary>
        /// Backed by gotTargetHostChanged; ClearSymbol raises it for every target-host change,
        /// whether or not a row matched.
        /// </summary>
        public event FileService UnregisterDrive
        {
            add
            {
                var oldHandler = gotTargetHostChanged;
                FileService assumed;
                do
                {
                    assumed = oldHandler;
                    var newHandler = (FileService)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref gotTargetHostChanged, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                var oldHandler = gotTargetHostChanged;
                FileService assumed;
                do
                {
                    assumed = oldHandler;
                    var newHandler = (FileService)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref gotTargetHostChanged, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }

        /// <summary>
        /// Backed by configChanged; ReplaceStub raises it after updating the affected rows'
        /// configuration names.
        /// </summary>
        public event Action<IConfigurationChangedArgs> FindNode
        {
            add
            {
                var oldHandler = configChanged;
                Action<IConfigurationChangedArgs> assumed;
                do
                {
                    assumed = oldHandler;
                    var newHandler = (Action<IConfigurationChangedArgs>)Delegate.Combine(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref configChanged, newHandler, assumed);
                } while (oldHandler != assumed);
            }
            remove
            {
                var oldHandler = configChanged;
                Action<IConfigurationChangedArgs> assumed;
                do
                {
                    assumed = oldHandler;
                    var newHandler = (Action<IConfigurationChangedArgs>)Delegate.Remove(assumed, value);
                    oldHandler = System.Threading.Interlocked.CompareExchange(ref configChanged, newHandler, assumed);
                } while (oldHandler != assumed);
            }
        }


        /// <summary>
        /// Created in the constructor; it receives PrintMemory as its hop lookup and reports errors
        /// and state changes back to IncreaseTextFile and GenerateStub.
        /// </summary>
        public override VectorHelper TgvmCollection
        {
            get => _sysMgr;
            protected set => _sysMgr = value;
        }


        private ActivatorConverter LayeringContext;
        
        private TimeSpan _activityTime;
        /// <summary>
        /// Highest collectorEvaluator.Maximum across rows, recomputed by Uncheck after each pass
        /// and passed to each row's PrintAddin in SelectView.
        /// </summary>
        public float _currentMaxMax = 0f;
        private ToolboxQueue syncHandler;
        private SummaryRenamedHandler updateQueueChange;
        private FileService gotTargetHostChanged;
        private Action<IConfigurationChangedArgs> configChanged;
        
        /// <summary>
        /// Rows waiting for a stats refresh, keyed by row UniqueID; an entry under refreshAllKey
        /// with a null value asks Uncheck to refresh every row instead. TryAdd keeps one entry per
        /// key, so repeated requests for the same row collapse into one.
        /// </summary>
        private ConcurrentDictionary<string, StubEditor> pendingServers = new ConcurrentDictionary<string, StubEditor>();
        /// <summary>
        /// A fresh GUID per instance, used as the refresh-all key in pendingServers.
        /// </summary>
        private string refreshAllKey = Guid.NewGuid().ToString();
        /// <summary>
        /// AutoResetEvent: each Set releases one WaitOne in OrderMethod and then resets, so several
        /// Sets before the loop waits produce a single pass, which then drains everything in
        /// pendingServers.
        /// </summary>
        private AutoResetEvent updateSignal = new AutoResetEvent(false);
        /// <summary>
        /// Pause OrderMethod takes before each wait for updateSignal unless instant updates are on;
        /// a zero or negative value disables it.
        /// </summary>
        private TimeSpan statUpdateDebounceWait = TimeSpan.FromMilliseconds(50);

        public TimeSpan StatUpdateDebounceWait
        {
            get => statUpdateDebounceWait;
            set => statUpdateDebounceWait = value;
        }

        private VectorHelper _sysMgr;

        public LicenseStatusMode EffectiveMode { get; private set; }

        /// <summary>
        /// Last comparer given to PrintEmulator (a new ActivitySite when one of that type was
        /// given); DeployActivity reuses it together with CurrentSortAscending.
        /// </summary>
        public BuilderToken CurrentSort { get; private set; }

        public bool CurrentSortAscending { get; private set; }

        /// <summary>
        /// Requires summary to be set; unlike Name there is no null guard.
        /// </summary>
        public bool IsAllTargets => summary.IsAllTargets;

        /// <summary>
        /// Returns an empty string and ignores assignments while summary is null.
        /// </summary>
        public string Name
        {
            get
            {
                if (summary != null)
                {
                    return summary.Name;
                }
                return "";
            }
            set
            {
                if (summary != null)
                {
                    summary.Name = value;
                }
            }
        }

        public string UniqueID => summary.UniqueID;
        
        /// <summary>
        /// The rows; every lookup, insertion and removal below goes through its predicate-based
        /// methods.
        /// </summary>
        private SelectionStackBitmapScope<StubEditor> _graphs = new SelectionStackBitmapScope<StubEditor>();

        private ISummary summary;
        /// <summary>
        /// renderQueueScheduler, itemChangeHandler and changesProcessed are set together by
        /// QuoteActivator and stay null before it; a non-null renderQueueScheduler marks that setup
        /// as done.
        /// </summary>
        private PaneQueue renderQueueScheduler;
        private DatabaseLayout itemChangeHandler;
        private System.Action changesProcessed;
        /// <summary>
        /// Holds Idle or Busy and is changed only with Interlocked.CompareExchange.
        /// </summary>
        private int renderState;
        /// <summary>
        /// Guards DeleteActivity so the stats loop is started once.
        /// </summary>
        private bool statsLoopStarted;

        /// <summary>
        /// The constructor wires the summary and view events. Dispose removes the summary handlers,
        /// but the Records handlers and Records.CleanComponent are not removed there.
        /// </summary>
        public AssistantStack(IPingServer owner, ISummary targetItem, DisplaySettings coreSettings,
            GeneralSettings parentUserData, MethodService graphColumnDefinition,
            LicenseStatusMode effectiveMode, bool IsMockBuilder = false)
            : base(owner, coreSettings, parentUserData)
        {
            _controller = owner;
            summary = targetItem;
            EffectiveMode = effectiveMode;
            SessionID = summary.ConfigurationID;
            
            // ColDefs is a copy used for stats and sorting; the caller's instance is kept as
            // DefaultColDefs.
            ColDefs = graphColumnDefinition.Copy();
            DefaultColDefs = graphColumnDefinition;

            // Mock builders fill rows from the summary's hosts right away; DisposeToolbar is async
            // void, so the constructor does not wait for those rows, and it starts before
            // TgvmCollection and the event handlers are set up.
            if (IsMockBuilder) {
                DisposeToolbar();
            }

            TgvmCollection = new VectorHelper(owner, this, true, EffectiveMode);
            TgvmCollection.mc = PrintMemory;
            TgvmCollection.RegisterPackage += IncreaseTextFile;
            TgvmCollection.UpdateOutline += GenerateStub;

            summary.TraceHopEvent += ResolveStream;
            summary.HostNameResolved += SearchPane;
            summary.TargetHostChanged += ClearSymbol;
            summary.SummaryChanged += ShowStore;
            summary.SummaryRenamed += EnablePage;
            summary.CollectorConfigurationChanged += ReplaceStub;
            summary.CollectorStatusChanged += CloseStream;
            
            Records.CleanComponent += ListToolbox;
            Records.AllocateSolution += CopyDatabase;
            Records.PrintAddin += RemoveGroup;
        }

        /// <summary>
        /// Read-only view over the row list returned by _graphs.NavigateCondition.
        /// </summary>
        public ReadOnlyCollection<StubEditor> BatchBuildServer()
        {
            return _graphs.NavigateCondition().AsReadOnly();
        }

        public bool ToggleStore(out int maxHopCount)
        {
            return _graphs.ExtractTemplate(servers => servers.Count, out maxHopCount);
        }

        /// <summary>
        /// True when some row has a collectorEvaluator; a null result from the lookup means none
        /// does.
        /// </summary>
        public bool HasItems => _graphs.RegisterTextFile(server => server.collectorEvaluator != null) != null;

        public bool HasSentinelRows
        {
            get
            {
                // The null-conditional applies only to server. A row whose collectorEvaluator is null
                // would still throw here.
                return _graphs.CloseDialog(server => !string.IsNullOrEmpty(server?.collectorEvaluator.SentinelName));
            }
        }
        public bool SelectGroup()
        {
            return summary.AnyRequireEntireDataAggregation();
        }

        /// <summary>
        /// Finds the row by collector and host ID, copies the new IP address into its host and
        /// posts a HostIPChanged change straight to the render queue, bypassing syncQueue. Before
        /// QuoteActivator the notification is skipped, but the event is still forwarded to
        /// UnregisterDrive subscribers.
        /// </summary>
        private void ClearSymbol(ITargetHostChangedArgs configEvent)
        {
            StubEditor managedServer = _graphs.RegisterTextFile(server => { return server.CollectorID == configEvent.CollectorID && server.host.HostID == configEvent.HostID; });

            if (managedServer != null)
            {
                managedServer.host.IPAddress = configEvent.IPAddress;

                var stubEventArgs = new SummaryChange
                {
                    TargetItem = managedServer,
                    Change = SummaryChangeType.HostIPChanged
                };

                renderQueueScheduler?.Invoke(() => itemChangeHandler(stubEventArgs));
            }

            gotTargetHostChanged?.Invoke(configEvent);
        }

        /// <summary>
        /// Starts OrderMethod on a long-running task and returns without awaiting it; a second call
        /// throws.
        /// </summary>
        public void DeleteActivity()
        {
            if (statsLoopStarted) { throw new Exception("Already Instantiated"); }

            statsLoopStarted = true;
            var unused = Task.Factory.StartNew(OrderMethod, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// One-time setup of the render path: ctx schedules work on the render queue, fn handles
        /// each change and en runs after each drain. The queue is created before HideDatabase is
        /// subscribed, so the handler never sees a null syncQueue; a second call throws once ctx
        /// has been stored.
        /// </summary>
        public void QuoteActivator(PaneQueue ctx, DatabaseLayout fn, Action en)
        {
            if (renderQueueScheduler != null) { throw new Exception("Already Initialized"); }
            renderQueueScheduler = ctx;
            itemChangeHandler = fn;
            changesProcessed = en;
            syncQueue = new ConcurrentQueue<SummaryChange>();
            Join += HideDatabase;
        }

        /// <summary>
        /// Enqueues a non-null change and schedules CopyTreeNode only for the caller that moves
        /// renderState from Idle to Busy; later callers just enqueue and the running drain picks
        /// their items up. For example three changes in quick succession cause one scheduled drain
        /// that handles all three. CopyTreeNode passes null to reschedule without adding anything.
        /// </summary>
        private void HideDatabase(SummaryChange arg)
        {
            if (arg != null) { syncQueue.Enqueue(arg); }

            if (renderQueueScheduler != null) {
                if (System.Threading.Interlocked.CompareExchange(ref renderState, Busy, Idle) == Idle) {
                    renderQueueScheduler?.Invoke(CopyTreeNode);
                }
            }
        }
        
        /// <summary>
        /// Fire-and-forget wrapper around IncreaseReference used by the constructor; any failure
        /// goes to IncreaseTextFile.
        /// </summary>
        private async void DisposeToolbar()
        {
            try {
                await IncreaseReference().ConfigureAwait(false);
            }
            catch (Exception ex) {
                IncreaseTextFile(ex);
            }
        }

        /// <summary>
        /// Hop lookup given to TgvmCollection.mc: finds the row for the config string and host and
        /// returns its Hop, or 0 when there is no row or no evaluator. ConnectPath throws for an
        /// empty config or host ID 0.
        /// </summary>
        private int PrintMemory(Seldevel.Model.IHost host, string config)
        {
            StubEditor managedServer = ConnectPath(config, host.HostID);

            RegistryResolver serverResultsTable = managedServer?.collectorEvaluator;
            var hops = serverResultsTable == null ? null : (int?) serverResultsTable.Hop;
            return hops ?? 0;
        }

        /// <summary>
        /// When TgvmCollection has no time graphs, moves the childUserData interaction mode to
        /// variableHeader and turns on live scrolling in captionInstance mode; other modes are left
        /// alone.
        /// </summary>
        private void GenerateStub(ActionInvoker currentState)
        {
            if (!TgvmCollection.HasTimeGraphs)
            {
                if (Records.InteractionMode == GroupSet.NetworkManager.childUserData)
                {
                    Records.InteractionMode = GroupSet.NetworkManager.variableHeader;
                }
                else if (Records.InteractionMode == GroupSet.NetworkManager.captionInstance)
                {
                    Records.IsLiveScrolling = true;
                }
            }
        }

        public async Task IncreaseReference()
        {
            // create a server for each host
            foreach (ISummaryItem hostInfo in summary.Hosts)
            {
                // Hosts are handled one after another; if a lookup throws, the remaining hosts get
                // no row.
                await IncreaseCommand(hostInfo.CollectorID, hostInfo.HostID).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// For the collector in the event, rewrites ConfigName on rows whose name differs and
        /// reports each as HostUpdated; rows already carrying the name raise nothing. The event is
        /// then forwarded to FindNode subscribers.
        /// </summary>
        private void ReplaceStub(IConfigurationChangedArgs configEvent)
        {
            foreach (var server in _graphs.IncreaseTextFile(server => server.CollectorID == configEvent.CollectorID && server.collectorEvaluator.ConfigName != configEvent.ConfigurationName))
            {
                server.collectorEvaluator.ConfigName = configEvent.ConfigurationName;
                SaveActivity(server);
            }
            configChanged?.Invoke(configEvent);
        }

        /// <summary>
        /// Copies a new collector status into that collector's rows whose recorded status differs
        /// and reports each as HostUpdated. JoinDatabase relies on this recorded status to drop
        /// closed rows.
        /// </summary>
        private void CloseStream(ICollectorStatusEventArgs e)
        {
            foreach (var server in _graphs.IncreaseTextFile(server => server.CollectorID == e.CollectorID && server.collectorEvaluator.CollectorStatus != e.NewStatus))
            {
                server.collectorEvaluator.CollectorStatus = e.NewStatus;

                SaveActivity(server);
            }
        }

        /// <summary>
        /// Forwards summary renames to HideSymbol subscribers.
        /// </summary>
        private void EnablePage(string oldSummaryName, string newSummaryName)
        {
            if (this.updateQueueChange != null)
            {
                this.updateQueueChange(oldSummaryName, newSummaryName);
            }
        }

        /// <summary>
        /// After a host name resolves, refreshes the host-based part of the row through
        /// IncreaseView with no stat. ConnectPath throws for an empty collector ID or host ID 0.
        /// </summary>
        private void SearchPane(IHostNameResolutionArgs e)
        {
            StubEditor managedServer = ConnectPath(e.CollectorID, e.HostID);
            if (managedServer != null)
            {
                IncreaseView(managedServer, null);
            }
        }

        /// <summary>
        /// Turns a summary change into the rows it touches, then raises Join for each with the same
        /// change type. HostAdded creates or finds the row, HostRemoved takes matching rows out of
        /// _graphs but still reports them, any other change with a host ID picks that single row,
        /// and one with only a collector ID picks all of that collector's rows. For example
        /// HostRemoved for collector A, host 5 removes row A/5 and reports it once.
        /// </summary>
        private async void ShowStore(ISummaryChangedEventArgs config)
        {
            try {
                var list = new List<StubEditor>();

                if (config.ChangeType == SummaryChangeType.HostAdded)
                {
                    list.Add(await IncreaseCommand(config.CollectorID, config.HostID).ConfigureAwait(false));
                }
                else if (config.ChangeType == SummaryChangeType.HostRemoved)
                {
                   _graphs.NavigateCondition().ForEach(server => {
                       if (server.host.HostID == config.HostID && server.CollectorID == config.CollectorID) {
                           TestFile(server, false);
                           list.Add(server);
                       }
                   });
                }
                else if (config.HostID > 0)
                {
                    StubEditor managedServer = _graphs.RegisterTextFile(server => { return server.host.HostID == config.HostID && server.CollectorID == config.CollectorID; });

                    if (managedServer != null)
                    {
                        list.Add(managedServer);
                    }
                }
                else if (!string.IsNullOrEmpty(config.CollectorID))
                {
                    list = _graphs.IncreaseTextFile(server => server.CollectorID == config.CollectorID);
                }

                if (this.syncHandler != null) {
                    foreach (StubEditor managedServer in list) {
                        this.syncHandler?.Invoke(new SummaryChange { TargetItem = managedServer, Change = config.ChangeType });
                    }
                }
            }
            catch (Exception e) {
                IncreaseTextFile(e);
            }
        }

        /// <summary>
        /// Asks the summary to drop every host of the given configuration; cancellation is
        /// swallowed and other errors reach the caller.
        /// </summary>
        public void Check(string configID)
        {
            try
            {
                summary.RemoveAllHostsFromSession(configID);
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        ///     Stops monitoring the specified server.
        ///     The server and its data will be removed from the configuration.
        /// </summary>
        /// <param name="targetItem">The server to remove from the configuration</param>
        public void QuoteTemplate(StubEditor targetItem)
        {
            if (targetItem != null) summary.RemoveHost(targetItem.CollectorID, targetItem.host.HostID);
            // No need to remove the server from ourself; that's taken care of by ShowStore().
        }

        /// <summary>
        /// Removes the row from _graphs, first closing its collector when doChecks is true; both
        /// callers in this class pass false, so the collector stays open.
        /// </summary>
        private void TestFile(StubEditor server, bool doChecks)
        {
            if (doChecks)
            {
                CollectorStatus result = server.Collector.Close(false);
            }
            _graphs.PrintAddin(server);
        }

        /// <summary>
        /// Records.CleanComponent handler: queues a full refresh in uriPosition mode, or in the
        /// other three listed modes only while live scrolling is off. TryAdd returns false when a
        /// refresh is already queued, which still leaves exactly one pending.
        /// </summary>
        private void ListToolbox()
        {
            if (Records.InteractionMode == GroupSet.NetworkManager.uriPosition ||
                ((Records.InteractionMode == GroupSet.NetworkManager.childUserData || Records.InteractionMode == GroupSet.NetworkManager.captionInstance || Records.InteractionMode == GroupSet.NetworkManager.variableHeader)
                    && !Records.IsLiveScrolling))
            {
                var bag = pendingServers.TryAdd(this.refreshAllKey, null); // wake up the consumer
                var setResult = this.updateSignal.Set();
            }
        }

        /// <summary>
        /// Records.AllocateSolution handler: always queues a full refresh and wakes the loop.
        /// </summary>
        private void CopyDatabase()
        {
            var bag = pendingServers.TryAdd(this.refreshAllKey, null); // wake up the consumer
            var setResult = this.updateSignal.Set();
        }

        /// <summary>
        /// Records.PrintAddin handler: queues a full refresh only while live scrolling is on.
        /// </summary>
        private void RemoveGroup()
        {
            if (Records.IsLiveScrolling)
            {
                var bag = pendingServers.TryAdd(this.refreshAllKey, null); // wake up the consumer
                var setResult = this.updateSignal.Set();
            }
        }

        /// <summary>
        /// Handles a trace event for a known row: host ID 0 is ignored, MostRecentTrace only moves
        /// forward, and with instant updates on the row is queued under its UniqueID and the loop
        /// is woken. Without instant updates no refresh is requested here, so row stats wait for a
        /// full refresh. Every matching event is also passed to TgvmCollection.GenerateStub.
        /// </summary>
        private void ResolveStream(ITraceEventArgs traceEvent)
        {
            if (traceEvent.HostID != 0)
            {
                StubEditor server = ConnectPath(traceEvent.CollectorID, traceEvent.HostID);
                if (server != null)
                {
                    if (Records.MostRecentTrace < traceEvent.TraceDate)
                    {
                        Records.MostRecentTrace = traceEvent.TraceDate;
                    }

                    if (Records.InstantTraceGraphHostUpdates)
                    {
                        bool good = this.pendingServers.TryAdd(server.UniqueID, server);
                        this.updateSignal.Set();
                    }

                    TgvmCollection.GenerateStub(traceEvent, true);
                }
            }
        }

        /// <summary>
        /// Creates a sentinel trace through the controller, loads its collector, adds a row for the
        /// collector's target host and records that host in the summary. Returns the collector, not
        /// the row.
        /// </summary>
        public async Task<ICollector> UncheckDialog(string name, string uriFilter, TimeSpan duration,
            long overrideMaxFileSize)
        {
            var configID = await _controller.CreateNewTraceOnSentinel(name, uriFilter, duration, overrideMaxFileSize, false).ConfigureAwait(false);

            var collector = await _controller.GetCollectorByIDAsync(configID).ConfigureAwait(false);

            var newCollector = await RemoveClient(collector.CollectorID, collector.TargetHost.HostID).ConfigureAwait(false);

            return collector;
        }

        /// <summary>
        /// Same steps as UncheckDialog for a trace created from an IP address and collector ID;
        /// switchPane is passed on to the controller.
        /// </summary>
        public async Task<ICollector> ClearTreeNode(string name, string coid, IPAddress ipAddress, string uriFilter, 
            TimeSpan duration, bool switchPane = true)
        {
            var configID = await _controller.CreateNewTraceAsync(name, ipAddress, coid, uriFilter, duration, null, switchPane).ConfigureAwait(false);

            var collector = await _controller.GetCollectorByIDAsync(configID).ConfigureAwait(false);

            var newCollector = await RemoveClient(collector.CollectorID, collector.TargetHost.HostID).ConfigureAwait(false);

            return collector;
        }

        /// <summary>
        /// Adds or finds the row, then registers the host in the summary only when a row was
        /// produced, so an unknown collector leaves the summary unchanged.
        /// </summary>
        public async Task<StubEditor> RemoveClient(string configId, int hostId)
        {
            var newServer = await IncreaseCommand(configId, hostId).ConfigureAwait(false);

            if (newServer != null)
            {
                summary.AddHost(configId, hostId);
            }

            return newServer;
        }

        /// <summary>
        /// Returns null when the controller has no collector for the ID; if GetHost returns null,
        /// the overload below falls back to the collector's target host.
        /// </summary>
        private async Task<StubEditor> IncreaseCommand(string configId, int hostId)
        {
            StubEditor managedServer = null;
            var collector = await _controller.GetCollectorByIDAsync(configId).ConfigureAwait(false);

            if (collector != null)
            {
                Seldevel.Model.IHost host = collector.GetHost(hostId);

                managedServer = IncreaseCommand(collector, host);
            }

            return managedServer;
        }

        /// <summary>
        /// Builds or finds the row for a collector and host. A null host means the collector's
        /// target host, which marks the row primary; otherwise the row is primary only when the
        /// host is the same reference as the target host. An empty collector ID or host ID 0
        /// throws.
        /// </summary>
        private StubEditor IncreaseCommand(ICollector collector, Seldevel.Model.IHost targetHost)
        {
            StubEditor managedServer = null;

            if (collector != null)
            {
                var primaryHost = false;

                if (targetHost == null)
                {
                    targetHost = collector.TargetHost;
                    primaryHost = true;
                } else
                {
                    primaryHost = collector.TargetHost == targetHost;
                }

                if (targetHost != null)
                {
                    if (string.IsNullOrEmpty(collector.CollectorID))
                    {
                        throw new Exception("actionItem.CollectorID property was unexpectedly empty.");
                    }

                    if (targetHost.HostID == 0)
                    {
                        throw new Exception("actionItem.HostID property was unexpectedly empty.");
                    }

                    // Configuration name, status and sentinel name are read before the lookup, so
                    // these calls are made even when the row already exists.
                    var sessionId = collector.GetConfigurationName();

                    var status = collector.GetStatus();

                    var sentinelName = collector.GetSentinelName();

                    // Rows are matched by collector SessionID and host ID; the factory yields a
                    // single new row, and FirstOrDefault takes the first row AllocateSolution
                    // returns.
                    managedServer = _graphs.AllocateSolution(server => server.SessionID == collector.SessionID && server.host.HostID == targetHost.HostID,
                        () => new[] { new StubEditor(targetHost, collector, primaryHost, sessionId, status, sentinelName) }).FirstOrDefault();

                    // Moves MostRecentTrace forward to the end of the collector's data, never
                    // back.
                    if (Records.MostRecentTrace < collector.GetDataTemporals().End)
                    {
                        Records.MostRecentTrace = collector.GetDataTemporals().End;
                    }
                }
            }

            return managedServer;
        }

        /// <summary>
        /// Validates both keys, then returns the row for the collector ID and host ID, or null when
        /// none matches. An InvalidOperationException from the lookup is rethrown wrapped, with
        /// both IDs in the message.
        /// </summary>
        public StubEditor ConnectPath(string coid, int hostId)
        {
            if (string.IsNullOrEmpty(coid)) { throw new Exception("configId not provided"); }
            if (hostId == 0) { throw new Exception("hostId not provided"); }

            StubEditor managedServer = null;

            try
            {
                managedServer = _graphs.RegisterTextFile(server => server.CollectorID == coid && server.host.HostID == hostId);
            }
            catch (InvalidOperationException e)
            {
                throw new Exception($"conf:'{coid}' srv:{hostId}", e);
            }
            return managedServer;
        }

        

        /// <summary>
        /// Starts the row's collector; the returned status is discarded and the row itself is not
        /// changed here.
        /// </summary>
        public void AttachConnection(StubEditor targetItem)
        {
            CollectorStatus result = targetItem.Collector.Start();
        }

        /// <summary>
        /// Pauses the row's collector; the returned status is discarded and the row itself is not
        /// changed here.
        /// </summary>
        public void RemoveMemory(StubEditor targetItem)
        {
            CollectorStatus result = targetItem.Collector.Pause();
        }

        /// <summary>
        /// Closes the collector and passes the host to TgvmCollection.HideDatabase; the row stays
        /// in _graphs until JoinDatabase drops it by its recorded Closed status.
        /// </summary>
        public void DisconnectRegistry(StubEditor targetItem)
        {
            CollectorStatus result = targetItem.Collector.Close(false);
            
            TgvmCollection.HideDatabase(targetItem.host);
        }

        /// <summary>
        /// True when any row belongs to the collector ID.
        /// </summary>
        public bool SearchControl(string coid)
        {
            return _graphs.CloseDialog(server => server.CollectorID == coid);
        }

        /// <summary>
        /// hostId comes first here but second for ConnectPath. Throws when no row matches instead
        /// of returning null.
        /// </summary>
        public DatabaseSet DisableSymbol(int hostId, string coid)
        {
            StubEditor managedServer = ConnectPath(coid, hostId);
            if (managedServer != null) return DisableSymbol(managedServer);
            throw new Exception($"invalid trace from config {coid} and host {hostId}");

        }

        /// <summary>
        /// Re-runs DNS resolution for the host through the row's collector; ConnectPath throws on
        /// empty IDs, and nothing happens when no row exists.
        /// </summary>
        public void ShowTemplate(ICollector collector, Seldevel.Model.IHost targetHost)
        {
            StubEditor managedServer = ConnectPath(collector.CollectorID, targetHost.HostID);
            if (managedServer != null)
            {
                managedServer.Collector.ReResolveDnsName(targetHost.HostID);
            }
        }

        /// <summary>
        /// Renames the host through the row's collector when a row exists.
        /// </summary>
        public void CopySolution(ICollector collector, Seldevel.Model.IHost targetHost, string newName)
        {
            StubEditor managedServer = ConnectPath(collector.CollectorID, targetHost.HostID);
            if (managedServer != null)
            {
                managedServer.Collector.RenameHost(targetHost.HostID, newName);
            }
        }

        public DatabaseSet DisableSymbol(StubEditor ss)
        {
            return DisableSymbol(ss.Collector, ss.host);
        }

        /// <summary>
        /// Gets the graph for the host and collector ID from TgvmCollection and sets its time
        /// bounds from the data range of the graph's own collector: Start becomes
        /// OldestPossibleTime and End becomes MostRecentTime.
        /// </summary>
        public DatabaseSet DisableSymbol(ICollector c, Seldevel.Model.IHost hostId)
        {
            DatabaseSet graph = TgvmCollection.FindNode(hostId, c.CollectorID);

            IDateTimeRange timeRange = graph.Collector.GetDataTemporals();
            graph.MostRecentTime = timeRange.End;
            graph.OldestPossibleTime = timeRange.Start;
            
            return graph;
        }


        /// <summary>
        /// Cancels first and then sets updateSignal, so a loop blocked in WaitOne wakes and sees
        /// the cancellation. Join is unsubscribed only when QuoteActivator ran, which is exactly
        /// when syncQueue exists.
        /// </summary>
        public override void Dispose()
        {
            cancellationToken.Cancel();
            updateSignal.Set();

            summary.TraceHopEvent -= ResolveStream;
            summary.HostNameResolved -= SearchPane;
            summary.SummaryChanged -= ShowStore;
            summary.TargetHostChanged -= ClearSymbol;
            summary.SummaryRenamed -= EnablePage;
            summary.CollectorConfigurationChanged -= ReplaceStub;
            if (this.syncQueue != null) { Join -= HideDatabase; }
            if (this.summary != null) { this.summary.Dispose(); }

            base.Dispose();
        }

        /// <summary>
        /// Only in all-targets mode: drops rows whose recorded status is Closed, then adds a row
        /// for the target host of each running collector that has none. Rows added here are not
        /// registered through summary.AddHost.
        /// </summary>
        public void JoinDatabase()
        {
            if (IsAllTargets)
            {
                // First, remove the servers whose collectors are closed.
                _graphs.IncreaseTextFile(server => server.collectorEvaluator.CollectorStatus == CollectorStatus.Closed).ForEach(ToggleAssembly);

                // Next, add any running collectors we are missing.
                var runningCollectors = _controller.GetRunningCollectorsIDs();

                for (int cindex = 0; cindex < runningCollectors.Length; cindex++)
                {
                    var coid = runningCollectors[cindex];

                    // Existing rows are matched by Collector.CollectorID only, so any row of a
                    // collector, whatever its host, counts as present.
                    StubEditor managedServer = _graphs.
                        RegisterTextFile(server => server.Collector.CollectorID == coid);

                    if (managedServer == null)
                    {
                        ICollector collector = _controller.GetCollectorByID(coid);
                        if (collector != null)
                        {
                            IncreaseCommand(collector, collector.TargetHost);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Queues a full refresh and runs Uncheck on the calling thread, without waking the loop.
        /// </summary>
        public void TestMemory()
        {
            var setMock = pendingServers.TryAdd(this.refreshAllKey, null);
            Uncheck();
        }

        /// <summary>
        /// Queues a full refresh and wakes the loop to process it.
        /// </summary>
        public void LoadMenu()
        {
            var setMock = pendingServers.TryAdd(this.refreshAllKey, null);  // wake up the consumer
            var bag3 = updateSignal.Set();
        }
        
        /// <summary>
        /// Drains pendingServers, refreshes the stats of the drained rows and, if any rows were
        /// drained, recomputes _currentMaxMax, reports the rows chosen by SelectView and reapplies
        /// the sort. Entries added after the scan has passed them stay queued for the next pass.
        /// </summary>
        public void Uncheck()
        {
            var updateList = new List<StubEditor>();

            foreach (KeyValuePair<string, StubEditor> server in pendingServers)
            {
                // Checked on every step: as soon as the refresh-all key is found the whole row
                // list is used and the rest of the queue is discarded, since every row gets
                // refreshed anyway.
                if (pendingServers.TryRemove(this.refreshAllKey, out var removedServer))
                {
                    updateList = _graphs.NavigateCondition();
                    pendingServers.Clear();
                    break;
                }

                if (pendingServers.TryRemove(server.Key, out removedServer))
                {
                    updateList.Add(removedServer);
                }
            }
            
            foreach (StubEditor managedServer in updateList)
            {
                DateTime start = Records.FocusLeftTime;
                DateTime end = Records.FocusRightTime;

                // In uriPosition mode the query covers everything up to the focus end rather than
                // just the focus window.
                if (Records.InteractionMode == GroupSet.NetworkManager.uriPosition)
                {
                    start = DateTime.MinValue;
                }
                IRouteHostStats traceNode = managedServer.Collector.GetTraceStatsByHostIDs(new[] { managedServer.host.HostID }, start, end, ColDefs.StatDefs.CleanComponent());
                // Closed collectors with no stats are skipped; an open collector with no stats
                // simply gets no update.
                if (traceNode == null && managedServer.Collector.GetStatus() == CollectorStatus.Closed)
                {
                    continue;
                }

                // On cancellation the pass stops without recomputing the maximum or sorting.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                // Only a result with exactly one stat is applied to the row.
                if (traceNode?.Stats?.Length == 1)
                {
                    traceNode.SetStatDefs(ColDefs.StatDefs);

                    IncreaseView(managedServer, traceNode.Stats[0]);
                }
            }
            
            
            // The maximum is recomputed after all rows are updated, so SelectView compares each
            // row with the new value.
            if (updateList.Any())
            {
                var currentMaxMax = _graphs.ToggleStore(server => server.collectorEvaluator.Maximum);

                if (currentMaxMax != _currentMaxMax)
                {
                    _currentMaxMax = currentMaxMax;
                }

                _graphs.IncreaseTextFile(SelectView)
                    .ForEach(ClearEditor);

                DeployActivity();
            }
        }

        // Manages displaying new statistics as they are recorded
        private void OrderMethod()
        {
            FunctionSiteBitmapScope.NavigateCondition("SERVMAN");

            // This event is never set, so WaitOne on it always times out and acts as a plain delay
            // of StatUpdateDebounceWait.
            var recentWakeUp = new ManualResetEvent(false);

            while (!cancellationToken.IsCancellationRequested)
            {
                // debounce
                if (StatUpdateDebounceWait.Ticks > 0)
                {
                    // The pause comes before waiting for the signal, so at least that much time
                    // passes between passes; Sets made meanwhile are kept by the AutoResetEvent
                    // and batched into one pass. Instant-update mode skips the pause.
                    if (!Records.InstantTraceGraphHostUpdates) {
                        bool worked = recentWakeUp.WaitOne(StatUpdateDebounceWait);
                    }
                }

                this.updateSignal.WaitOne();

                // Dispose sets updateSignal after cancelling, so this check ends the loop instead
                // of running one more pass.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                
                Uncheck();
            }
        }


        /// <summary>
        /// Raises Join with HostUpdated for the row; after QuoteActivator this goes through
        /// HideDatabase to the render queue.
        /// </summary>
        private void SaveActivity(StubEditor targetItem)
        {
            syncHandler?.Invoke(new SummaryChange { TargetItem = targetItem, Change = SummaryChangeType.HostUpdated });
        }


        /// <summary>
        /// Reads the hop number from the stat (0 when there is no stat or no definitions, cast to
        /// ushort), refreshes the host-based data when the row has a host, and applies the stat and
        /// hop when a stat is given. A single HostUpdated is raised if either step reports a
        /// change; SearchPane passes null to refresh only the host part.
        /// </summary>
        public void IncreaseView(StubEditor server, IRouteHostStat traceEvent)
        {
            var serverHasChanged = false;
            var sourceHasChanged = false;

            RegistryResolver serverResultsTable = server.collectorEvaluator;
            var hop = (ushort)(traceEvent?.StatDefs?.HostHopNumber[traceEvent, 0] ?? 0);
            if (server.host != null)
            {
                sourceHasChanged = serverResultsTable.NavigateCondition(hop, server.collectorConnected, server.host);
            }

            if (traceEvent != null)
            {
                serverHasChanged = serverResultsTable.ExtractTemplate(traceEvent);

                serverResultsTable.Hop = hop;
            }

            if (serverHasChanged || sourceHasChanged)
            {
                SaveActivity(server);
            }
        }

        /// <summary>
        /// Reapplies the last sort; does nothing until PrintEmulator has stored a comparer.
        /// </summary>
        public void DeployActivity()
        {
            if (CurrentSort != null) {
                PrintEmulator(CurrentSort, CurrentSortAscending);
            }
        }

        /// <summary>
        /// Stores the sort and sorts rows with a chain of comparers: the given one, then the
        /// ICMP/DISPLAYSINK, Loader and SystemName columns when ColDefs has them and they are not
        /// the same instance as the given one, then PartitionSettings last. For example sorting by
        /// the Loader column gives Loader, ICMP/DISPLAYSINK, SystemName, PartitionSettings. A null
        /// comparer clears CurrentSort and sorts nothing.
        /// </summary>
        public void PrintEmulator(BuilderToken bkpcomparer, bool sortAscending)
        {
            // An ActivitySite argument is stored as a new ActivitySite, while the chain below
            // still uses the given instance.
            if (bkpcomparer is ActivitySite) {
                CurrentSort = new ActivitySite();
            } else {
                CurrentSort = bkpcomparer;
            }

            CurrentSortAscending = sortAscending;
            if (CurrentSort != null) {
                // Sort the data by the search fields, in order.
                string[] searchValues = { "ICMP/DISPLAYSINK", "Loader", "SystemName" };

                var comparers = new List<IComparer<RegistryResolver>>
                {
                    bkpcomparer
                };

                foreach (var searchField in searchValues)
                {
                    BuilderToken bkpSearcher = ColDefs.FindByName(searchField);
                    if (bkpSearcher != null && bkpcomparer != bkpSearcher) {
                        comparers.Add(bkpSearcher);
                    }
                }

                comparers.Add(new PartitionSettings());
                if (_graphs.BatchBuildServer(new SummaryItemComparer(comparers, sortAscending))) {
                    LayeringContext?.Invoke(this);
                }
            }
        }


        /// <summary>
        /// Builds label and value pairs for the configuration name, the row count and the focus
        /// window in local time; three rows give Systems with 3.
        /// </summary>
        public List<List<string>> ReplaceDevice()
        {
            var records = new List<List<string>>
            {
                new List<string>
                {
                    "Config",
                    Name
                },
                new List<string>
                {
                    "Systems",
                    BatchBuildServer().Count.ToString()
                },
                new List<string>
                {
                    "Timespan",
                    $"{Records.FocusLeftTime.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ss")} - {Records.FocusRightTime.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:ss")}"
                }
            };

            return records;
        }


        /// <summary>
        /// Collectors of rows whose live GetStatus is not Closed, projected lazily; a collector
        /// appears once per row, so one with several host rows is repeated.
        /// </summary>
        public IEnumerable<ICollector> ExtractPath()
        {
            return _graphs
                .IncreaseTextFile(server => server.Collector.GetStatus() != CollectorStatus.Closed)
                .Select(server => server.Collector);
        }


        /// <summary>
        /// Case-insensitive substring search that tries host names across all rows first, then IP
        /// address text, then alias names; the first matching row's collector wins. An empty search
        /// matches as soon as any row has a host name, since IndexOf returns 0 for an empty string.
        /// </summary>
        public override bool NavigateCondition(string search, out ICollector matchedCollector)
        {
            matchedCollector = _graphs.RegisterTextFile(server => server.Collector.TargetHost.HostName.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)?.Collector;
            if(matchedCollector != null) {
                return true;
            }

            matchedCollector = _graphs.RegisterTextFile(server => server.Collector.TargetHost.IPAddress.ToString().IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)?.Collector;
            if (matchedCollector != null) {
                return true;
            }
            matchedCollector = _graphs.RegisterTextFile(server => server.Collector.TargetHost.AliasName.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)?.Collector;
            if (matchedCollector != null)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Runs on the render queue: hands each queued change to itemChangeHandler, calls
        /// changesProcessed once, and returns renderState to Idle. A change enqueued after the
        /// drain loop but before the reset would otherwise wait for the next change, so a non-empty
        /// queue triggers HideDatabase(null) to schedule another drain.
        /// </summary>
        private void CopyTreeNode()
        {
            while (syncQueue.Any()) {
                if (syncQueue.TryDequeue(out var change)) {
                    itemChangeHandler(change);
                }
            }

            changesProcessed();

            int inner = System.Threading.Interlocked.CompareExchange(ref renderState, Idle, Busy);
            if (syncQueue.Any()) {
                HideDatabase(null);
            }
        }

        /// <summary>
        /// Removal used by JoinDatabase; the collector is not closed.
        /// </summary>
        private void ToggleAssembly(StubEditor server) => TestFile(server, doChecks: false);

        /// <summary>
        /// Row filter for Uncheck, testing each row against the current maximum.
        /// </summary>
        private bool SelectView(StubEditor server) => server.collectorEvaluator.PrintAddin(_currentMaxMax);

        /// <summary>
        /// Reports a row chosen by SelectView as HostUpdated.
        /// </summary>
        private void ClearEditor(StubEditor server) => SaveActivity(server);
    }
}

#pragma warning restore 67
