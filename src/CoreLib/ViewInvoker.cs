using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace CoreLib
{
    /// <summary>
    /// The server collector: one per traced target. It owns the trace engine (SymbolTable), the
    /// hosts, routes, samples and comments of its session, and its start/pause/close state.
    /// The code also calls it TraceCollector and CollectorInvoker. It is served to clients under
    /// its collector ID, which CollectorProxy reads as its contract ID. Its session storage
    /// (RegisterPackage) is attached by the ping server once the session is stored.
    /// </summary>
    [HasSurrogateType(typeof(CollectorProxy))]
    public class ViewInvoker : RemotableService, ICollector
    {
        private readonly NetworkEventArgs server;
        private readonly Func<string, CollectorSettings> getConfiguration;
        private readonly BitmapProvider scheduler;
        private readonly IServerTransport transport;
        private readonly OptionsTable entities = new OptionsTable();
        private readonly Hosts hosts = new Hosts();
        private readonly List<ContextEditor> recentRoutes = new List<ContextEditor>();
        private readonly ResourceFactory dnsResolver = ReferenceTable.instance;
        private readonly CancellationTokenSource cancellation = new CancellationTokenSource();
        private readonly SymbolTable engine;
        private readonly object statusLock = new object();
        private readonly ConcurrentDictionary<int, BuilderHelper> hostEvents = new ConcurrentDictionary<int, BuilderHelper>();
        private readonly ConcurrentDictionary<int, bool> hostsWithAlert = new ConcurrentDictionary<int, bool>();
        private readonly List<SampleRangeRequest> sampleRangeRequests = new List<SampleRangeRequest>();
        private readonly Subject<object> magnetoCommands = new Subject<object>();
        private readonly BroadcastBlock<bool> dataChanged = new BroadcastBlock<bool>(null);
        private string originalTarget;
        private CollectorSettings configuration;
        private string configurationID;
        private TimeSpan traceInterval;
        private CollectorStatus status = CollectorStatus.Uninitialized;
        private bool finalHopOnly;
        private int traceNumber;

        public event MenuItemConverter StatusChanged;
        public event Action<ICollectorStatusEventArgs, ViewInvoker> BatchBuildServer;
        public event GroupScope TraceHopEvent;
        public event NextTraceStartedHandler HideSymbol;
        public event GroupScope TraceCompleteEvent;
        public event SampleSetAddedHandler SampleSetAdded;
        public event Action<Exception> UnregisterDrive;
        public event Action<Exception> FindNode;
        public event MemoryStream ConfigurationChanged;
        public event MemoryTree TraceIntervalChanged;
        public event AssemblyDesigner FinalHopOnlyChanged;
        public event FileService TargetHostChanged;
        public event Action<ViewInvoker> ToggleStore;
        public event Action<ViewInvoker, ReferenceContext> SelectGroup;
        public event Action<ViewInvoker, Hosts> Join;
        public event HostHasAlertChangedHandler HostHasAlertChanged;
        public event BitmapCollection CommentsChanged;
        public event HostNameResolvedHandler HostNameChanged;
        public event Action<string> UINotice;
        public event DriveLayout PersistenceModeChanged;
        public event DynamicDnsModeChangedHandler DynamicDnsModeChanged;

        /// <summary>
        /// The ping server's collector: engine settings come from the server's configurations.
        /// </summary>
        public ViewInvoker(NetworkEventArgs server, BitmapProvider scheduler, IServerTransport transport, CollectorMode mode, string sessionID, long hubSessionID)
            : this(configID => (server.GetConfiguration(configID) as ServerConfiguration)?.Engine, scheduler, transport, mode, sessionID, hubSessionID)
        {
            this.server = server;
        }

        /// <summary>
        /// getConfiguration gives the engine settings of a configuration ID; scheduler is the
        /// probe scheduler shared by all collectors.
        /// </summary>
        public ViewInvoker(Func<string, CollectorSettings> getConfiguration, BitmapProvider scheduler, IServerTransport transport, CollectorMode mode, string sessionID, long hubSessionID)
            : base(transport, Guid.NewGuid().ToString(), true)
        {
            this.getConfiguration = getConfiguration;
            this.scheduler = scheduler;
            this.transport = transport;
            axq = mode;
            SessionID = string.IsNullOrEmpty(sessionID) ? Guid.NewGuid().ToString() : sessionID;
            HubSessionID = hubSessionID;

            engine = new SymbolTable(entities, hosts, recentRoutes, scheduler, CollectorID, dnsResolver, () => TraceInterval, GetStatus, () => configuration, () => finalHopOnly, cancellation.Token, () => Interlocked.Increment(ref traceNumber));
            engine.ayo = OnNextTraceStarted;
            engine.ayp = CloseStream;
            engine.NavigateCondition += OnSampleSetAdded;
            engine.UpdateOutline += ClearSymbol;
            hosts.HostCreated += host => SelectGroup?.Invoke(this, host);
            hosts.HostUpdated += OnHostUpdated;
            scheduler.RegisterCollector(CollectorID, engine.CleanComponent);
        }

        public string CollectorID
        {
            get { return ContractID; }
        }
        public string SessionID { get; private set; }
        public long HubSessionID { get; private set; }
        public CollectorMode axq { get; private set; }
        public string SentinelID { get; set; }
        public long HubSentinelID { get; set; }
        public string MagnetoID { get; set; }
        public DateTime FirstStartedAt { get; set; }
        public DateTime StoppedAt { get; set; }

        /// <summary>
        /// The target as the session stores it once storage is attached, else as typed.
        /// </summary>
        public string OriginalTarget
        {
            get { return RegisterPackage != null ? RegisterPackage.OriginalTarget : originalTarget; }
        }

        /// <summary>
        /// The session storage: samples, routes, hosts and exception bundles of the session.
        /// Null until the ping server attaches it (ExtractTemplate).
        /// </summary>
        public ActionStack RegisterPackage { get; private set; }

        /// <summary>
        /// The session's stored sample aggregations.
        /// </summary>
        public DomainTree AggregateRequests { get; set; }

        /// <summary>
        /// A collector loaded from a sample file stays paused until the samples are imported:
        /// starting it throws RequiresImportToStartException.
        /// </summary>
        public bool RequiresImportToStart { get; set; }

        /// <summary>
        /// The engine settings of the current configuration.
        /// </summary>
        public CollectorSettings UpdateOutline
        {
            get { return configuration; }
        }

        public string ConfigurationID
        {
            get { return configurationID; }
        }

        /// <summary>
        /// The DNS resolver that names the collector's hosts.
        /// </summary>
        public ResourceFactory CloseDialog
        {
            get { return dnsResolver; }
        }

        /// <summary>
        /// Sample ranges clients asked for lately; the sample trimmer keeps what they hold.
        /// </summary>
        public List<SampleRangeRequest> axt
        {
            get { return sampleRangeRequests; }
        }

        /// <summary>
        /// The routes the engine still traces on; the sample trimmer keeps them.
        /// </summary>
        public List<ContextEditor> aws
        {
            get { return recentRoutes; }
        }

        /// <summary>
        /// Gets a post whenever the session got data to pass on to the hub (sentinel sync).
        /// </summary>
        public BroadcastBlock<bool> PathSample
        {
            get { return dataChanged; }
        }

        /// <summary>
        /// Samples can't be loaded into a collector that is tracing.
        /// </summary>
        public bool EnableDirectory
        {
            get { return IsRunning(); }
        }

        public SessionPersistenceMode PersistenceMode
        {
            get { return GetPersistenceMode(); }
        }

        IHost ICollector.TargetHost
        {
            get { return TargetHost; }
        }

        public OptionsTable Entities
        {
            get { return entities; }
        }

        public Hosts Hosts
        {
            get { return hosts; }
        }

        public ReferenceContext TargetHost
        {
            get { return hosts.TargetHost; }
        }

        public bool IsTracingFullRoute
        {
            get { return !finalHopOnly; }
        }

        public CollectorStatus Status
        {
            get { return GetStatus(); }
            set { lock (statusLock) status = value; }
        }

        public bool IsRunning()
        {
            return Status == CollectorStatus.Running;
        }

        /// <summary>
        /// A cloud-connect collector mirrors a sentinel's session through the hub.
        /// </summary>
        public bool IsCloudConnect()
        {
            return axq == CollectorMode.Magneto;
        }

        public CollectorStatus GetStatus()
        {
            return status;
        }

        public Task<CollectorStatus> GetStatusAsync()
        {
            return Task.FromResult(GetStatus());
        }

        public TimeSpan TraceInterval
        {
            get { return traceInterval; }
            set
            {
                if (traceInterval == value)
                    return;
                traceInterval = value;
                SendMagnetoCommand(new TraceIntervalMessage { Interval = (uint)value.TotalMilliseconds });
                TraceIntervalChanged?.Invoke(new TraceIntervalChangedArgs { CollectorID = CollectorID, Interval = value });
            }
        }

        public void SetTraceInterval(TimeSpan interval)
        {
            TraceInterval = interval;
        }

        public TimeSpan GetTraceInterval()
        {
            return TraceInterval;
        }

        public Task<TimeSpan> GetTraceIntervalAsync()
        {
            return Task.FromResult(GetTraceInterval());
        }

        /// <summary>
        /// Takes the engine settings of the configuration; final-hop-only follows them.
        /// </summary>
        public void SetConfiguration(string configID)
        {
            CollectorSettings settings = getConfiguration(configID);
            configurationID = configID;
            configuration = settings;
            SetFinalHopOnly(settings.FinalHopOnly);
            SendMagnetoCommand(new SetSettingsMessage { ConfigID = configID, ConfigJson = (server?.GetConfiguration(configID) as ServerConfiguration)?.Serialize(), GenericPacketType = settings.PingTypeID });
            ConfigurationChanged?.Invoke(new ConfigurationChangedArgs { CollectorID = CollectorID, ConfigurationID = configID });
        }

        public string GetConfigurationName()
        {
            return server?.GetConfiguration(configurationID)?.Name;
        }

        public Task<string> GetConfigurationNameAsync()
        {
            return Task.FromResult(GetConfigurationName());
        }

        public string GetConfigurationID()
        {
            return configurationID;
        }

        public Task<string> GetConfigurationIDAsync()
        {
            return Task.FromResult(GetConfigurationID());
        }

        public bool IsTracingToFullRoute()
        {
            return IsTracingFullRoute;
        }

        /// <summary>
        /// Switches between tracing the full route and probing the target only.
        /// </summary>
        public void AdjustRoute(bool showFullRoute, TreeNodeDictionary comment = null)
        {
            SetFinalHopOnly(!showFullRoute);
            if (comment != null)
                entities.Comments.Merge(comment);
        }

        private void SetFinalHopOnly(bool value)
        {
            if (finalHopOnly == value)
                return;
            finalHopOnly = value;
            FinalHopOnlyChanged?.Invoke(new FinalHopOnlyChangedArgs { CollectorID = CollectorID, FinalHopOnly = value });
        }

        /// <summary>
        /// Sets the target: the description as typed, its address and host name.
        /// </summary>
        public void ResolveStream(string targetDescription, IPAddress targetIP, string targetHostname)
        {
            originalTarget = targetDescription;
            var target = new ReferenceContext(1, targetHostname ?? string.Empty, targetIP);
            hosts.SetTargetHost(target);
            TargetHostChanged?.Invoke(new TargetHostChangedArgs { CollectorID = CollectorID, HostID = target.HostID, IPAddress = targetIP });
        }

        /// <summary>
        /// The HostEvents service of one host: its hop results and name changes.
        /// </summary>
        public IHostEvents GetHostEvents(int hostID)
        {
            return hostEvents.GetOrAdd(hostID, id => new BuilderHelper(id, transport));
        }

        public ReferenceContext GetHost(int hostID)
        {
            return hosts.GetHostByHostID(hostID);
        }

        IHost ICollector.GetHost(int hostID)
        {
            return GetHost(hostID);
        }

        public IHost GetTargetHost()
        {
            return TargetHost;
        }

        /// <summary>
        /// IDs the collector does not know give null entries.
        /// </summary>
        public IHost[] GetHosts(int[] hostIDs)
        {
            return hostIDs.Select(id => (IHost)hosts.GetHostByHostID(id)).ToArray();
        }

        /// <summary>
        /// The ID of a found host (not the empty host) with this address, or -1.
        /// </summary>
        public int FindHostByIP(IPAddress ip)
        {
            ReferenceContext host = hosts.GetHostsCopy().FirstOrDefault(h => h.HostID > 0 && h.AllocateSolution(ip));
            return host == null ? -1 : host.HostID;
        }

        /// <summary>
        /// The target as typed, followed by the target's alias in brackets when it has one.
        /// </summary>
        public string GetOriginalTargetWithAlias()
        {
            if (TargetHost == null || string.IsNullOrEmpty(TargetHost.AliasName))
                return OriginalTarget;
            return $"{OriginalTarget} ({TargetHost.AliasName})";
        }

        /// <summary>
        /// A host's alias is its user-given name.
        /// </summary>
        public void RenameHost(int hostID, string newName)
        {
            ReferenceContext host = hosts.GetHostByHostID(hostID);
            if (host != null)
                hosts.SetAliasName(host, newName);
        }

        public void ReResolveDnsName(int hostID)
        {
            ReferenceContext host = hosts.GetHostByHostID(hostID);
            if (host != null)
                hosts.ReResolveName(dnsResolver, host);
        }

        public bool HostHasAlert(int hostID)
        {
            return hostsWithAlert.TryGetValue(hostID, out bool hasAlert) && hasAlert;
        }

        public void SetHostHasAlert(int hostID, bool hasAlert)
        {
            if (HostHasAlert(hostID) == hasAlert)
                return;
            hostsWithAlert[hostID] = hasAlert;
            HostHasAlertChanged?.Invoke(new HostHasAlertChangedArgs { HostID = hostID, HasAlert = hasAlert });
        }

        public IList<IComment> GetComments()
        {
            return entities.Comments.FindAll<IComment>(c => !c.Deleted);
        }

        /// <summary>
        /// The comment nearest to the date, if it lies within maxDiffMinutes of it.
        /// </summary>
        public IComment GetComment(DateTime date, double maxDiffMinutes)
        {
            return entities.Comments.FindAll(c => !c.Deleted && Math.Abs((c.Date - date).TotalMinutes) <= maxDiffMinutes)
                .OrderBy(c => Math.Abs((c.Date - date).Ticks)).FirstOrDefault();
        }

        /// <summary>
        /// Create makes a new comment from the given date and text; Insert stores a comment made
        /// elsewhere as it is; Update changes the text; Delete removes it. Subscribers get the
        /// stored comment.
        /// </summary>
        public IComment UpdateComment(IComment comment, CommentAction action)
        {
            TreeNodeDictionary result;
            switch (action)
            {
                case CommentAction.Create:
                    result = entities.Comments.Add(comment.Date, comment.Contents);
                    break;
                case CommentAction.Insert:
                    result = new TreeNodeDictionary(comment);
                    entities.Comments.Merge(result);
                    break;
                case CommentAction.Update:
                    result = entities.Comments.Update(comment.CommentID, comment.Contents);
                    break;
                default:
                    result = entities.Comments.Delete(comment.CommentID);
                    break;
            }
            if (result != null)
                dataChanged.Post(true);
            if (result != null)
                CommentsChanged?.Invoke(new CommentChangedArgs { Comment = result, Action = action });
            return result;
        }

        /// <summary>
        /// The average target latency of the complete samples in the range; lost probes do not
        /// count. NaN when there is none.
        /// </summary>
        public float GetTargetHostAverageLatency(DateTime startTime, DateTime endTime)
        {
            List<float> latencies;
            lock (entities)
            {
                latencies = entities.SampleSets.ShowStore
                    .Where(s => s.IsComplete && s.TraceDatime >= startTime && s.TraceDatime <= endTime)
                    .Select(s => s.AllocateSolution(TargetHost))
                    .Where(l => l >= 0f)
                    .ToList();
            }
            return latencies.Count == 0 ? float.NaN : latencies.Average();
        }

        /// <summary>
        /// From the first to the last sample.
        /// </summary>
        public IDateTimeRange GetDataTemporals()
        {
            return new DateTimeRange(entities.NavigateCondition, entities.UpdateOutline);
        }

        /// <summary>
        /// Starts tracing; the first trace is scheduled at once. A closed collector stays closed.
        /// </summary>
        public CollectorStatus Start()
        {
            bool firstTime;
            lock (statusLock)
            {
                if (status == CollectorStatus.Closed || status == CollectorStatus.Running)
                    return status;
                if (RequiresImportToStart)
                    throw new RequiresImportToStartException();
                firstTime = FirstStartedAt == default(DateTime);
                if (firstTime)
                    FirstStartedAt = DateTime.UtcNow;
                status = CollectorStatus.Running;
            }
            // A cloud-connect collector does not trace itself: its sentinel does.
            if (axq != CollectorMode.Magneto)
                scheduler.RegisterPackage(engine.PrintAddin(true));
            SendMagnetoCommand(new StartMessage());
            RaiseStatus(CollectorAction.Started, firstTime);
            return status;
        }

        /// <summary>
        /// Stops scheduling new traces; traces already sent still complete.
        /// </summary>
        public CollectorStatus Pause()
        {
            lock (statusLock)
            {
                if (status != CollectorStatus.Running)
                    return status;
                status = CollectorStatus.Paused;
                StoppedAt = DateTime.UtcNow;
            }
            SendMagnetoCommand(new PauseMessage());
            RaiseStatus(CollectorAction.Paused, false);
            return status;
        }

        public CollectorStatus Close(bool allCollectorsClosing = false)
        {
            lock (statusLock)
            {
                if (status == CollectorStatus.Closed)
                    return status;
                status = CollectorStatus.Closed;
                if (StoppedAt == default(DateTime))
                    StoppedAt = DateTime.UtcNow;
            }
            engine.RegisterPackage();
            scheduler.UnregisterCollector(CollectorID);
            cancellation.Cancel();
            SendMagnetoCommand(new CloseMessage());
            magnetoCommands.OnCompleted();
            RaiseStatus(CollectorAction.Closed, false);
            ToggleStore?.Invoke(this);
            Dispose();
            return status;
        }

        private void RaiseStatus(CollectorAction action, bool firstTime)
        {
            var args = new CollectorStatusEventArgs { CollectorID = CollectorID, Action = action, NewStatus = status, FirstTimeStarted = firstTime };
            StatusChanged?.Invoke(args);
            BatchBuildServer?.Invoke(args, this);
        }

        private void OnNextTraceStarted(INextTraceStartedEventArgs args)
        {
            args.CollectorID = CollectorID;
            HideSymbol?.Invoke(args);
        }

        /// <summary>
        /// Passes on a hop result: the engine's and the ones a sentinel sends through the hub.
        /// </summary>
        public void CloseStream(ITraceEventArgs args)
        {
            if (hostEvents.TryGetValue(args.HostID, out BuilderHelper events))
                events.AllocateSolution(args);
            TraceHopEvent?.Invoke(args);
            if (args.TraceComplete)
                TraceCompleteEvent?.Invoke(args);
        }

        private void OnHostUpdated(ReferenceContext host, long updateNumber)
        {
            var args = new ClientResolver(host) { CollectorID = CollectorID };
            if (hostEvents.TryGetValue(host.HostID, out BuilderHelper events))
                events.RegisterPackage(args);
            dataChanged.Post(true);
            HostNameChanged?.Invoke(args);
        }

        /// <summary>
        /// A session that persists locally stores each new route and sample; a failed save is
        /// reported (FindNode), the sample stays in memory.
        /// </summary>
        private void OnSampleSetAdded(DirectoryHelper sampleSet, bool createdNewRoute)
        {
            if (RegisterPackage != null && RegisterPackage.PersistenceMode == SessionPersistenceMode.PersistLocally)
            {
                try
                {
                    if (createdNewRoute)
                        TestFile(sampleSet.NavigateCondition);
                    RegisterPackage.InsertToolbar(sampleSet, entities, hosts);
                }
                catch (Exception exception)
                {
                    FindNode?.Invoke(exception);
                }
            }
            dataChanged.Post(true);
            SampleSetAdded?.Invoke(sampleSet, createdNewRoute);
        }

        /// <summary>
        /// Reports an error of the collector (the engine's, or one a sentinel sent).
        /// </summary>
        public void ClearSymbol(Exception exception)
        {
            UnregisterDrive?.Invoke(exception);
        }

        /// <summary>
        /// Attaches the session storage; its persistence and DNS mode changes are passed on.
        /// </summary>
        public void ExtractTemplate(ActionStack storage)
        {
            RegisterPackage = storage;
            storage.NavigateCondition += args => PersistenceModeChanged?.Invoke(args);
            storage.UpdateOutline += args => DynamicDnsModeChanged?.Invoke(args);
        }

        /// <summary>
        /// Opens a stored session: attaches its storage, takes its IDs, loads its hosts (the
        /// target is host 1; Join tells they are loaded) and the time range it covers.
        /// </summary>
        public void UncheckDialog(ActionStack storage)
        {
            ExtractTemplate(storage);
            SentinelID = storage.SentinelID;
            HubSentinelID = storage.HubSentinelID;
            MagnetoID = storage.MagnetoID;
            DateTime first, last;
            lock (entities)
            {
                storage.UnregisterDrive(hosts);
                storage.ToggleStore(entities, hosts, out first, out last);
            }
            ReferenceContext target = hosts.GetHostByHostID(1);
            if (target != null)
                hosts.SetTargetHost(target);
            Join?.Invoke(this, hosts);
            FirstStartedAt = first;
            StoppedAt = last;
            Status = CollectorStatus.Paused;
        }

        /// <summary>
        /// Takes a stored aggregation of the session as the one to continue.
        /// </summary>
        public void ShowStore(GroupEventArgs aggregateRequest)
        {
            AggregateRequests.CloseDialog = aggregateRequest;
        }

        /// <summary>
        /// Aggregates the session's stored samples into buckets of the configuration's
        /// aggregation size, going on from where the aggregation got to (at first from the
        /// session's first start, or first sample): each pass completes the session file holding
        /// that time.
        /// </summary>
        public void ProcessSampleSetAggregation(ProgressInfo progressInfo = null)
        {
            if (AggregateRequests == null || (progressInfo != null && progressInfo.CancelTokenSource.IsCancellationRequested))
                return;
            DateTime from = FirstStartedAt != default(DateTime) ? FirstStartedAt : entities.NavigateCondition;
            GroupEventArgs views = AggregateRequests.CloseDialog;
            if (views != null)
                lock (views)
                    if (views.Count > 0 && views.Max(view => view.AggregationEnd) > from)
                        from = views.Max(view => view.AggregationEnd);
            AggregateRequests.CleanComponent(SessionID, from, configuration.AggregationBucketSize, entities, hosts, GetStatus);
        }

        /// <summary>
        /// Without stored aggregations a client must aggregate all of the data itself.
        /// </summary>
        public bool RequiresEntireDataAggregation()
        {
            return AggregateRequests == null;
        }

        /// <summary>
        /// A session without storage is ad hoc.
        /// </summary>
        public SessionPersistenceMode GetPersistenceMode()
        {
            return RegisterPackage == null ? SessionPersistenceMode.AdHoc : RegisterPackage.PersistenceMode;
        }

        public Task<SessionPersistenceMode> GetPersistenceModeAsync()
        {
            return Task.FromResult(GetPersistenceMode());
        }

        public Task SetPersistenceMode(SessionPersistenceMode newMode)
        {
            RegisterPackage?.ExtractTemplate(newMode);
            return Task.CompletedTask;
        }

        public void SetDynamicDnsMode(DynamicDnsMode newMode)
        {
            RegisterPackage?.PrintAddin(newMode);
        }

        public bool HasBeenPersisted()
        {
            return GetPersistenceMode() == SessionPersistenceMode.PersistLocally;
        }

        /// <summary>
        /// Imports the session: stores all of its data now (and what comes later) and aggregates
        /// it; a collector loaded from a file can start after that. Progress goes to the server's
        /// progress info of that loader ID, if any.
        /// </summary>
        public void PersistEntities(string progressLoaderID)
        {
            ProgressInfo progress = (progressLoaderID == null ? null : server?.ClearTreeNode(progressLoaderID)) ?? new ProgressInfo(transport);
            lock (entities)
                RegisterPackage.CleanComponent(entities, hosts, progress);
            RegisterPackage.ExtractTemplate(SessionPersistenceMode.PersistLocally);
            ProcessSampleSetAggregation(progress);
            RequiresImportToStart = false;
        }

        /// <summary>
        /// The sentinel is known here by its ID.
        /// </summary>
        public string GetSentinelName()
        {
            return SentinelID;
        }

        public Task<string> GetSentinelNameAsync()
        {
            return Task.FromResult(GetSentinelName());
        }

        /// <summary>
        /// An administrator's pause stops tracing until the administrator lifts it; lifting it
        /// leaves the collector paused.
        /// </summary>
        public CollectorStatus AdminAppropriation(bool disable)
        {
            lock (statusLock)
            {
                if (status == CollectorStatus.Closed)
                    return status;
                if (status == CollectorStatus.Running)
                    StoppedAt = DateTime.UtcNow;
                status = disable ? CollectorStatus.AdminPaused : (status == CollectorStatus.AdminPaused ? CollectorStatus.Paused : status);
            }
            RaiseStatus(CollectorAction.Paused, false);
            return status;
        }

        /// <summary>
        /// Makes sure the samples of the range, and extraSamplesBefore samples before it, are
        /// in memory: what is missing is loaded from the session storage. The request is kept so
        /// the sample trimmer does not drop them at once.
        /// </summary>
        public void EnsureSampleRangeLoaded(DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad = -1)
        {
            lock (sampleRangeRequests)
                sampleRangeRequests.Add(new SampleRangeRequest { DateRequested = DateTime.UtcNow, LoadedTo = startTime });
            if (RegisterPackage == null)
                return;
            lock (entities)
            {
                int index = entities.SampleSets.GenerateStub(startTime);
                if (entities.NavigateCondition <= startTime && (index < 0 ? ~index : index) >= extraSamplesBefore)
                    return;
                RegisterPackage.HideSymbol(entities, hosts, startTime, endTime, extraSamplesBefore, maxSamplesToLoad);
            }
        }

        /// <summary>
        /// The samples within the range (UTC ticks, -1 for an open end), at most maxCount of them
        /// loaded from storage.
        /// </summary>
        public List<DirectoryHelper> GetSamples(ContextHelper range, int maxCount)
        {
            DateTime start = range.Start == -1 ? DateTime.MinValue : new DateTime(range.Start, DateTimeKind.Utc);
            DateTime end = range.End == -1 ? DateTime.MaxValue : new DateTime(range.End, DateTimeKind.Utc);
            EnsureSampleRangeLoaded(start, end, 0, maxCount);
            lock (entities)
                return entities.SampleSets.ShowStore.Where(s => s.TraceDatime >= start && s.TraceDatime <= end).ToList();
        }

        /// <summary>
        /// The newest count samples in memory; all of them when count is not positive.
        /// </summary>
        public List<DirectoryHelper> GetSamples(int count)
        {
            lock (entities)
            {
                IList<DirectoryHelper> all = entities.SampleSets.ShowStore;
                return all.Skip(count > 0 ? Math.Max(0, all.Count - count) : 0).ToList();
            }
        }

        public IRouteHostStats GetTraceStats(DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
        {
            return GetTraceStatsByHostIDs(null, startDatime, endDatime, StatDefIDs);
        }

        /// <summary>
        /// Statistics of the complete samples in the range for the given hosts (null: the hosts of
        /// the last route in the range), one record per host with the built-in stats asked for.
        /// Lost probes count as packets but not in the latency figures.
        /// </summary>
        public IRouteHostStats GetTraceStatsByHostIDs(int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs)
        {
            SolutionConverter allDefs = new SolutionConverter(true);
            SolutionConverter defs = allDefs.RegisterTextFile(StatDefIDs?.Where(id => allDefs.ExtractTemplate(id) != null).ToArray());
            EnsureSampleRangeLoaded(startDatime, endDatime, 1);
            List<DirectoryHelper> samples;
            lock (entities)
                samples = entities.SampleSets.ShowStore.Where(s => s.IsComplete && s.TraceDatime >= startDatime && s.TraceDatime <= endDatime).ToList();
            ContextEditor lastRoute = samples.Count == 0 ? null : samples[samples.Count - 1].NavigateCondition;
            IEnumerable<ReferenceContext> statHosts = hostIDs == null
                ? (lastRoute == null ? Enumerable.Empty<ReferenceContext>() : lastRoute.Hosts.GetHosts())
                : hostIDs.Select(id => hosts.GetHostByHostID(id)).Where(h => h != null);
            var stats = new List<IRouteHostStat>();
            foreach (ReferenceContext host in statHosts)
            {
                var stat = new QueueManager(host.HostID, DeviceInvoker.captionInstance, defs) { RangeStart = startDatime, RangeEnd = endDatime };
                List<float> probes = samples.Select(s => s.AllocateSolution(host)).Where(l => l >= 0f || l == LatencyValue.Lost).ToList();
                List<float> latencies = probes.Where(l => l >= 0f).ToList();
                stat.SetValue(defs.TotalPacketCount, probes.Count);
                stat.SetValue(defs.LostPacketCount, probes.Count - latencies.Count);
                if (latencies.Count > 0)
                {
                    stat.SetValue(defs.LastLatency, latencies[latencies.Count - 1]);
                    stat.SetValue(defs.Average, latencies.Average());
                    stat.SetValue(defs.Minimum, latencies.Min());
                    stat.SetValue(defs.Maximum, latencies.Max());
                }
                if (latencies.Count > 1)
                    stat.SetValue(defs.Jitter, latencies.Zip(latencies.Skip(1), (a, b) => Math.Abs(b - a)).Average());
                if (lastRoute != null && lastRoute.Hosts.TryGetHopNumber(host, out ushort hop))
                    stat.SetValue(defs.HostHopNumber, hop);
                stat.SetValue(defs.RouteLength, lastRoute == null ? 0 : lastRoute.Hosts.Count);
                stat.SetValue(defs.RouteChanged, samples.Any(s => s.RouteChanged));
                stat.SetValue(defs.HasAlert, HostHasAlert(host.HostID));
                stat.SetValue(defs.ConfigName, GetConfigurationName());
                stat.SetValue(defs.SentinelName, GetSentinelName());
                stat.SetValue(defs.CollectorStatus, Status);
                stats.Add(stat);
            }
            return new AspectEditor { RouteHosts = lastRoute == null ? new int[0] : lastRoute.Hosts.GetHostIDs(), Stats = stats.ToArray() };
        }

        public IDataPointBuckets GetDataPointBuckets(int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter)
        {
            return PaneManager.NavigateCondition(this, entities, hostID, startTime, endTime, ticksPerPoint, includeJitter);
        }

        /// <summary>
        /// The samples in memory as CSV, within the focus range (UTC ticks; not positive: open).
        /// Wide: one row per sample with a latency column per hop. Else one row per sample and
        /// hop with the hop's address and name.
        /// </summary>
        public string GetCsvString(bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd)
        {
            DateTime start = focusDateStart > 0 ? new DateTime(focusDateStart, DateTimeKind.Utc) : DateTime.MinValue;
            DateTime end = focusDateEnd > 0 ? new DateTime(focusDateEnd, DateTimeKind.Utc) : DateTime.MaxValue;
            List<DirectoryHelper> samples;
            lock (entities)
                samples = entities.SampleSets.ShowStore.Where(s => s.TraceDatime >= start && s.TraceDatime <= end).ToList();
            var csv = new StringBuilder();
            int maxHop = samples.Count == 0 ? 0 : samples.Max(s => s.NavigateCondition.Hosts.Count == 0 ? 0 : s.NavigateCondition.Hosts.LastHopNumber);
            csv.AppendLine(wideFormat ? "Date," + string.Join(",", Enumerable.Range(1, maxHop).Select(h => "Hop " + h)) : "Date,Hop,IP,Name,Latency");
            foreach (DirectoryHelper sample in samples)
            {
                string date = sample.TraceDatime.ToString(dateFormat, CultureInfo.InvariantCulture);
                if (wideFormat)
                    csv.AppendLine(date + "," + string.Join(",", Enumerable.Range(1, maxHop).Select(h => sample.HostLatencies.ContainsKey((ushort)h) ? sample.RegisterPackage((ushort)h) : string.Empty)));
                else
                    foreach (KeyValuePair<ushort, ReferenceContext> hop in sample.NavigateCondition.Hosts.Where(h => sample.HostLatencies.ContainsKey(h.Key)))
                        csv.AppendLine(string.Join(",", date, hop.Key, hop.Value.IPAddress, hop.Value.HostName, sample.RegisterPackage(hop.Key)));
            }
            return csv.ToString();
        }

        /// <summary>
        /// Writes the CSV of the focus range (all when null) to the stream and leaves it open.
        /// </summary>
        public void ConnectPath(Stream csvDataStream, bool wideFormat, string dateFormat, ContextHelper focusRange)
        {
            using (var writer = new StreamWriter(csvDataStream, new UTF8Encoding(false), 4096, true))
                writer.Write(GetCsvString(wideFormat, dateFormat, focusRange == null ? -1 : focusRange.Start, focusRange == null ? -1 : focusRange.End));
        }

        /// <summary>
        /// Shows a problem to the users of the collector; false when nobody listens.
        /// </summary>
        public bool ReportException(string message)
        {
            Action<string> notice = UINotice;
            if (notice == null)
                return false;
            notice(message);
            return true;
        }

        /// <summary>
        /// The commands a cloud-connect collector sends its sentinel (start, pause, close,
        /// settings, interval).
        /// </summary>
        public IObservable<object> RemoveMemory()
        {
            return magnetoCommands.AsObservable();
        }

        private void SendMagnetoCommand(IMagnetoMessageForSession command)
        {
            if (axq != CollectorMode.Magneto)
                return;
            command.SessionID = HubSessionID;
            magnetoCommands.OnNext(command);
        }

        /// <summary>
        /// How far the session's data goes: the last ID of each kind the hub sync sends.
        /// </summary>
        public ISessionSyncState AttachConnection()
        {
            var state = new LineService { HubSessionID = HubSessionID, HubSentinelID = HubSentinelID, SessionUniqueID = SessionID };
            List<ExceptionBundle> bundles = RegisterPackage?.SearchPane();
            state.LastExceptionBundleID = bundles == null || bundles.Count == 0 ? 0 : bundles.Max(b => b.CloudID);
            List<ReferenceContext> allHosts = hosts.GetHostsCopy();
            state.LastHostUpdateID = allHosts.Count == 0 ? 0 : allHosts.Max(h => h.UpdateNumber);
            state.LastCommentUpdateID = entities.Comments.CurrentUpdateNumber;
            lock (entities)
            {
                state.LastRouteID = entities.Routes.UpdateOutline;
                state.LastSampleSetID = entities.SampleSets.Count == 0 ? 0 : entities.SampleSets.ShowStore.Max(s => s.DbID);
            }
            return state;
        }

        /// <summary>
        /// The routes with IDs after fromRouteID up to toRouteID, from memory or storage.
        /// </summary>
        public IEnumerable<ContextEditor> ClearTreeNode(long fromRouteID, long toRouteID)
        {
            var routes = new List<ContextEditor>();
            lock (entities)
                for (long id = fromRouteID + 1; id <= toRouteID; id++)
                {
                    ContextEditor route = entities.Routes.CloseDialog(id) ?? RegisterPackage?.SelectGroup(entities, hosts, id);
                    if (route != null)
                        routes.Add(route);
                }
            return routes;
        }

        /// <summary>
        /// The comments changed after the update number.
        /// </summary>
        public IEnumerable<TreeNodeDictionary> IncreaseCommand(long fromUpdateNumber)
        {
            return entities.Comments.FindAll(c => c.UpdateNumber > fromUpdateNumber).OrderBy(c => c.UpdateNumber);
        }

        /// <summary>
        /// The stored sample sets with IDs after fromID up to toID.
        /// </summary>
        public IEnumerable<DirectoryHelper> RemoveClient(long fromID, long toID)
        {
            if (RegisterPackage == null)
                return Enumerable.Empty<DirectoryHelper>();
            lock (entities)
                return RegisterPackage.BatchBuildServer(entities, hosts, fromID, toID, (int)Math.Min(int.MaxValue, toID - fromID));
        }

        /// <summary>
        /// The target moved to another address.
        /// </summary>
        public void DisableSymbol(IPAddress targetIP, ConfigProvider target)
        {
            ResolveStream(OriginalTarget, targetIP, target.Hostname);
        }

        /// <summary>
        /// Stores a new route of the session.
        /// </summary>
        public void TestFile(ContextEditor route)
        {
            RegisterPackage?.EnableDirectory(route, entities, hosts);
        }

        /// <summary>
        /// A sample set a sentinel sent (source is the hub service): stored under its ID and
        /// passed on like the engine's.
        /// </summary>
        public void Check(object source, DirectoryHelper sampleSet, long sampleSetDbID)
        {
            RegisterPackage?.IncreaseTextFile(sampleSet, entities, hosts, sampleSetDbID);
            SampleSetAdded?.Invoke(sampleSet, false);
        }

        /// <summary>
        /// The cloud-connect state of the session, with the time its last sample was stored.
        /// </summary>
        public ICloudConnectSessionInfo PrintAddin(DateTime lastSampleSetPersisted)
        {
            DirectoryHelper last;
            lock (entities)
                last = entities.SampleSets.Count == 0 ? null : entities.SampleSets.ShowStore[entities.SampleSets.Count - 1];
            return new CloudConnectSessionInfo
            {
                OriginalTarget = OriginalTarget,
                LastSampleSetPersistedDateTime = lastSampleSetPersisted,
                LastSampleSetCollectedDateTime = last == null ? DateTime.MinValue : last.TraceDatime,
                SessionUniqueID = SessionID,
                HubSessionID = HubSessionID,
                LastSampleSetDbId = last == null ? 0 : last.DbID,
                Status = axq
            };
        }
    }
}
