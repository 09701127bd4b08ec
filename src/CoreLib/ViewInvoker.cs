using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Remoting;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.PacketGenerator;

namespace CoreLib
{
    /// <summary>
    /// The server collector: one per traced target. It owns the trace engine (SymbolTable), the
    /// hosts, routes, samples and comments of its session, and its start/pause/close state.
    /// The code also calls it TraceCollector and CollectorInvoker. It is served to clients under
    /// its collector ID, which CollectorProxy reads as its contract ID.
    /// </summary>
    public class ViewInvoker : RemotableService
    {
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
        public event GroupScope InsertToolbar;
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
            engine.ayp = OnTraceHop;
            engine.NavigateCondition += OnSampleSetAdded;
            engine.UpdateOutline += OnEngineException;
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
        public string OriginalTarget { get; private set; }
        public DateTime FirstStartedAt { get; private set; }
        public DateTime StoppedAt { get; private set; }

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
            ConfigurationChanged?.Invoke(new ConfigurationChangedArgs { CollectorID = CollectorID, ConfigurationID = configID });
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
            OriginalTarget = targetDescription;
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
                firstTime = FirstStartedAt == default(DateTime);
                if (firstTime)
                    FirstStartedAt = DateTime.UtcNow;
                status = CollectorStatus.Running;
            }
            scheduler.RegisterPackage(engine.PrintAddin(true));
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
            RaiseStatus(CollectorAction.Paused, false);
            return status;
        }

        public CollectorStatus Close(bool allCollectorsClosing)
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
            RaiseStatus(CollectorAction.Closed, false);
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

        private void OnTraceHop(ITraceEventArgs args)
        {
            if (hostEvents.TryGetValue(args.HostID, out BuilderHelper events))
                events.AllocateSolution(args);
            TraceHopEvent?.Invoke(args);
            if (args.TraceComplete)
                InsertToolbar?.Invoke(args);
        }

        private void OnHostUpdated(ReferenceContext host, long updateNumber)
        {
            var args = new ClientResolver(host) { CollectorID = CollectorID };
            if (hostEvents.TryGetValue(host.HostID, out BuilderHelper events))
                events.RegisterPackage(args);
            HostNameChanged?.Invoke(args);
        }

        private void OnSampleSetAdded(DirectoryHelper sampleSet, bool createdNewRoute)
        {
            SampleSetAdded?.Invoke(sampleSet, createdNewRoute);
        }

        private void OnEngineException(Exception exception)
        {
            UnregisterDrive?.Invoke(exception);
        }
    }
}
