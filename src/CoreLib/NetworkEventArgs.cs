/*
 * Hosts a remotable service that ties settings, agent events, a cloud hub link and LAN discovery
 * runs together for its remote clients. The constructor loads server and engine configuration,
 * prepares a local settings folder, and builds a StreamType worker. That worker shares this
 * class's cancellation source and message event, and reads back the licence mode and the
 * collectors through callbacks. If the deprecated flag is set, OpenPlugin wires the MagHubService
 * handlers and starts a long-running task. Discovery runs, progress entries, previews and
 * summaries are kept in collections that are each locked on themselves. Dispose cancels the shared
 * token, wakes the worker through the event, then releases the hub link and the base service.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Linq;
using MetaUI;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;


namespace CoreLib
{
    public partial class NetworkEventArgs : Remoting.RemotableService, IPingServer, IDisposable
    {
        public const int ServiceAttributes = 1000;
        public const int SaveFilters = 1000;
        public const int StreamSegmentsTask = 500000;
        public const int MemberMapping = 30000;

        private string _sessionID;
        private TimeSpan _updateTime;

        /// <summary>
        /// Passed to StreamType at construction; Dispose cancels it and then sets _messageEvent, so
        /// the cancellation and the wake-up both reach that worker.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private AutoResetEvent _messageEvent = new AutoResetEvent(false);


        private readonly DeploymentManager snippet;
        /// <summary>
        /// Default licence-mode source, replaceable through EffectiveMode; AttachPath reads the
        /// property on every call, so a replaced delegate takes effect at once.
        /// </summary>
        private Func<LicenseStatusMode> _getEffectiveMode = () => Presentation.Current.UpdateOutline();
        private BitmapProvider _imageProvider;

        private readonly ConcurrentDictionary<string, ViewInvoker> _outputProxyNodes = new ConcurrentDictionary<string, ViewInvoker>();
        private readonly SolutionConverter _solutionConverter = new SolutionConverter(true);

        /// <summary>
        /// Keyed by LoaderID and guarded by a lock on the dictionary itself; NavigateCondition and
        /// UpdateOutline are the only shown removers.
        /// </summary>
        private Dictionary<string, Seldevel.Model.ProgressInfo> _notificationProgressInfos = new Dictionary<string, Seldevel.Model.ProgressInfo>();
        
        private List<TreeNodeHelper> _messbarIcons;
        private TreeNodeHelper beansEditor;

        /// <summary>
        /// Active LAN discovery runs keyed by request GUID; every read and write happens under a
        /// lock on this dictionary.
        /// </summary>
        private Dictionary<string, PageProvider> _notificationHandlers = new Dictionary<string, PageProvider>();

        private ISquad _pluginManager;
        private ISquad _solutionManager;
        private ActivityLoader _activityLoader = new ActivityLoader();

        public MethodFactory pickFactory;
        public MethodFactory displayFactory;

        private readonly QueueLayout _resources;

        /// <summary>
        /// Pending collectors handed over by AddResource, guarded by a lock on the list.
        /// </summary>
        private List<ViewInvoker> _currentPreviews = new List<ViewInvoker>();
        /// <summary>
        /// Created signaled, so the first wait on it passes without any AddResource call; after
        /// that each Set releases one waiter and resets.
        /// </summary>
        private AutoResetEvent _currentDrive = new AutoResetEvent(true);

        private Func<DatabaseScope> _getCurrentLicense;
        private Func<Task<bool>> _getConfirmAutoUpdateTask;
        private Func<Task> _getAutoUpdateTask;

        /// <summary>
        /// Starts as true but is always overwritten in the constructor by the deprecated argument;
        /// it decides whether OpenPlugin runs.
        /// </summary>
        private readonly bool performer = true;
        private MagHubService _eventSubscriber;

        private AspectEventArgs _aspectEventArgs;
        private ActionService _actionService;
        private AgentEnablementChangedHandler _treeNodeResolver;
        private ExceptionHandler _optionsTree;
        private ActivityDictionary _activityDictionary;
        private static Seldevel.Settings.SettingStorage _sharedSettings;
        private ResourceFactory _resourceFactory;
        private ActionCollection _actionCollection;
        private ConcurrentDictionary<string, ViewInvoker> _collectors;
        private readonly Seldevel.Settings.SettingStorage _designLocalSettings;
        private readonly StreamType _messageAndUpdateManager;
        private Func<ToolboxStream> _getToolboxStream;
        private AggregationProcessStateHandler _pluginStack;

        /// <summary>
        /// Order matters here: SettingStorage is assigned before both settings reads, and the
        /// QuoteActivator folder is created before _designLocalSettings is built on it. With a null
        /// agent no agent handlers are attached, and with deprecated false the hub link is never
        /// created.
        /// </summary>
        public NetworkEventArgs(QueueLayout resources, 
                                    Remoting.IServerTransport transport, 
                                    Seldevel.Settings.SettingStorage settings, 
                                    DeploymentManager agent, 
                                    Action coreShutdown,
                                    Action bootEntry = null,
                                    bool deprecated = true) : base(transport, StubToken.NavigateCondition(91697), true)
        {
            _resources = resources;
            performer = deprecated;
            SettingStorage = settings;

            // runtimeSettings is read but not used further in this method.
            var runtimeSettings = SettingStorage.GetServerSettings();
            var engineSettings = SettingStorage.GetServerConfiguration(ProjectInfo.ServiceAttributes);           

            // The engine configuration supplies both the default configuration ID and the default
            // trace interval exposed by the read-only properties below.
            this.DefaultConfigurationID = engineSettings.ID;
                       
            this.DefaultTraceInterval = engineSettings.Engine.TraceInterval;

            if (!Directory.Exists(QuoteActivator))
            {
                Directory.CreateDirectory(QuoteActivator);
            }

            _designLocalSettings = new Seldevel.Settings.SettingStorage(QuoteActivator, PaneInvoker.ServiceAttributes);
            _designLocalSettings.GetLastEffectiveMode = () => Presentation.Current.NavigateCondition();
            _imageProvider = new BitmapProvider(coreShutdown, bootEntry);
            _imageProvider.NavigateCondition += ClearSymbol;
            Collectors = new ConcurrentDictionary<string, ViewInvoker>();
            _messbarIcons = new List<TreeNodeHelper>();

            // The worker receives the shared token and event plus three callbacks: ClearSymbol,
            // AttachPath for the current licence mode, and JoinTemplate for a snapshot of the
            // collectors.
            _messageAndUpdateManager = new StreamType(_cancellationTokenSource, _messageEvent, ClearSymbol, AttachPath, JoinTemplate);

            snippet = agent;
            // A null agent leaves IsPersistenceInitialized false and makes StartNewSquad skip
            // persistence.
            if (snippet != null)
            {
                snippet.IncreaseTextFile += ReplaceStub;
                snippet.InsertToolbar += CloseStream;
                snippet.BatchBuildServer += EnablePage;
            }

            if (performer)
            {
                OpenPlugin();
            }
        }

        /// <summary>
        /// Creates the cloud hub link with its handlers and starts the aggregation worker that
        /// AddResource feeds.
        /// </summary>
        private void OpenPlugin()
        {
            _eventSubscriber = new MagHubService(DnsResolver, BitmapProvider.PacketGenerators, SettingStorage, HideDatabase, RemoveGroup, null);
            _eventSubscriber.UseMagHubConfigUrlRequest = UseMagHubConfigUrl;
            _eventSubscriber.ContextException += ExtractToolbox;
            _eventSubscriber.LogSilentException += ShowRegistry;
            _eventSubscriber.MagnetoClientChanged += AttachMemory;
            _eventSubscriber.MagnetoClientConnectionChanged += RemoveCondition;
            _eventSubscriber.MagnetoConnectionEstablished += ClearPath;
            _eventSubscriber.MagnetoConnectionRejected += DeployMenuItem;
            _eventSubscriber.SentinelConnectionRejected += SymbolSite;
            _eventSubscriber.LndRequest += StartLndRequest;
            // The stop message is reduced to its RequestGuid, so stops from the hub and timeouts
            // from a provider share one removal path.
            _eventSubscriber.LndStop += stop => StopLndRequest(stop.RequestGuid);
            _eventSubscriber.LndDataFromSentinel += RelayLndData;
            // LongRunning hints the scheduler to give ShowMemory its own thread instead of tying
            // up a pool thread.
            Task.Factory.StartNew(ShowMemory, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// A viewer's LAN discovery request on this agent: the first request of a run starts a
        /// discovery controller from _getToolboxStream; a repeated one (the viewer's refresh)
        /// restarts its inactivity window. A run that times out is stopped.
        /// </summary>
        private void StartLndRequest(MagHubShared.Messaging.Messages.MagnetoMessages.LndRequestMessage request)
        {
            // The lookup and the add happen under one lock, so two concurrent requests with the
            // same GUID cannot both create a provider; the second is treated as a refresh.
            lock (_notificationHandlers)
            {
                PageProvider provider;
                if (_notificationHandlers.TryGetValue(request.RequestGuid, out provider))
                {
                    provider.RegisterPackage();
                    return;
                }
                provider = new PageProvider(request, _eventSubscriber.SentinelClient, _getToolboxStream());
                // The provider's own NavigateCondition event removes and disposes it through
                // StopLndRequest.
                provider.NavigateCondition += () => StopLndRequest(request.RequestGuid);
                _notificationHandlers.Add(request.RequestGuid, provider);
            }
        }

        private void StopLndRequest(string requestGuid)
        {
            // The entry is removed under the lock but disposed after it is released. A second stop
            // for the same GUID, for example a hub stop racing a timeout, finds nothing and
            // returns, so each provider is disposed by one caller only.
            PageProvider provider;
            lock (_notificationHandlers)
            {
                if (!_notificationHandlers.TryGetValue(requestGuid, out provider))
                {
                    return;
                }
                _notificationHandlers.Remove(requestGuid);
            }
            provider.Dispose();
        }

        /// <summary>
        /// Devices an agent found for this viewer go to the clients one event per device.
        /// </summary>
        private void RelayLndData(MagHubShared.Messaging.Messages.SentinelMessages.LndDataMessage data)
        {
            // An empty device list raises nothing; the handler is re-checked for each device, so a
            // handler removed mid-loop stops receiving the rest.
            foreach (var device in data.LndDevices)
            {
                SentinelLndDeviceDataReceived?.Invoke(new SentinelLndDeviceDataArgs
                {
                    SentinelID = data.SentinelID,
                    IP = device.IP,
                    Hostname = device.Hostname,
                    MacAddress = device.MacAddress,
                    MacVendorInfo = device.MacVendorInfo,
                    ResponseLatency = device.ResponseLatency,
                    Descriptions = device.Descriptions,
                    DiscoveryProtocols = device.DiscoveryProtocols
                });
            }
        }

        /// <summary>
        /// Returns false when there is no agent or when the agent has no MasterStorage yet.
        /// </summary>
        public bool IsPersistenceInitialized()
        {
            return snippet?.MasterStorage != null;
        }

        /// <summary>
        /// The list is locked only for the add, and the event is set after the lock is released.
        /// Several adds before the waiter runs leave a single signal, with all of those collectors
        /// in the list.
        /// </summary>
        private void AddResource(ViewInvoker collector)
        {
            lock (_currentPreviews)
            {
                _currentPreviews.Add(collector);
            }
            _currentDrive.Set();
        }

        private LicenseStatusMode AttachPath()
        {
            return EffectiveMode();
        }

        /// <summary>
        /// ConcurrentDictionary.Values returns a point-in-time copy, so the array is a snapshot and
        /// later collector changes do not affect it.
        /// </summary>
        private ViewInvoker[] JoinTemplate()
        {
            return Collectors.Values.ToArray();
        }

        /// <summary>
        /// Removing a LoaderID that is not present does nothing.
        /// </summary>
        private void NavigateCondition(Seldevel.Model.ProgressInfo progressInfo)
        {
            lock (_notificationProgressInfos)
            {
                _notificationProgressInfos.Remove(progressInfo.LoaderID);
            }
        }

        private void UpdateOutline()
        {
            lock (_notificationProgressInfos)
            {
                // ToList materialises the cancelled entries first; removing them while the
                // dictionary was still being enumerated would throw.
                foreach (var cancelled in _notificationProgressInfos.Values.Where(p => p.CancelTokenSource.IsCancellationRequested).ToList())
                {
                    _notificationProgressInfos.Remove(cancelled.LoaderID);
                }
            }
        }

        /// <summary>
        /// Completes synchronously after marking the current operation complete, returning an
        /// already finished task.
        /// </summary>
        private Task ReleaseProgressAsync(Seldevel.Model.ProgressInfo progressInfo)
        {
            progressInfo.SetCurrentOperationCompleted();
            return Task.CompletedTask;
        }

        public Task<ISquad> StartNewSquad(string description)
        {
            // Each squad gets a fresh GUID and a UTC creation time and starts marked as running.
            ISquad squad = new Squad { Guid = Guid.NewGuid(), Description = description, CreatedTimestamp = DateTime.UtcNow, IsCurrentlyRunning = true };
            // Persists only when both the agent and its MasterStorage exist; otherwise the squad
            // lives only in memory.
            snippet?.MasterStorage?.SquadStorage.AllocateSolution(squad);
            // Replaces the running squad; the previous one is not touched here, so its
            // IsCurrentlyRunning flag stays as it was.
            _pluginManager = squad;
            return Task.FromResult(squad);
        }

        public ISquad GetRunningSquad()
        {
            return _pluginManager;
        }

        public ISummary GetAllTargetsSummary()
        {
            return beansEditor;
        }

        public ISummary CreateNewSummary(string name)
        {
            // The summary's unique ID is a new GUID string, which is what FindSummaryByUniqueID
            // matches on.
            TreeNodeHelper summary = new TreeNodeHelper(this, false, Transport, name, Guid.NewGuid().ToString());
            lock (_messbarIcons)
            {
                _messbarIcons.Add(summary);
            }
            // Raised after the lock is released, so handlers may call back into
            // FindSummaryByUniqueID without contending for the list.
            SummaryListUpdated?.Invoke();
            return summary;
        }

        public ISummary FindSummaryByUniqueID(string summaryUniqueID)
        {
            lock (_messbarIcons)
            {
                // Returns null when no summary matches, and the first one added when several share
                // an ID.
                return _messbarIcons.FirstOrDefault(s => s.UniqueID == summaryUniqueID);
            }
        }

        public Task<Seldevel.Model.IHostStatDef[]> GetAllHostStatDefs()
        {
            return Task.FromResult(StatDefs.RegisterPackage());
        }

        public ICollectorSessionData[] GetCollectorSessionData()
        {
            // Projects each collector to its CollectorID and SessionID pair, taken from the
            // dictionary's snapshot of values.
            return Collectors.Values.Select(c => new CollectorSessionData { CollectorID = c.CollectorID, SessionID = c.SessionID }).ToArray<ICollectorSessionData>();
        }

        /// <summary>
        /// Runs the SQLite integrity check on each file of the database folder.
        /// </summary>
        public string[] GetDatabaseIntegrity()
        {
            // Produces one "file name: result" entry per file in the custom data folder, whatever
            // its extension.
            return Directory.GetFiles(GetCustomDataFolder()).Select(f => Path.GetFileName(f) + ": " + new MenuFactory().NavigateCondition<SQLitePCL.SQLite3Provider_e_sqlite3>(f)).ToArray();
        }

        public IMetaStuff GetPacketTypeMeta(string genName)
        {
            return SettingStorage.GetMetaStuff(genName);
        }

        public MetaSettings GetNewServerConfig()
        {
            return new MetaSettings(SettingStorage.CreateServerConfiguration());
        }

        public string ClearMaghubClientSettings()
        {
            return SettingStorage.ClearMaghubClientSettings();
        }

        /// <summary>
        /// Being async void, it gives the caller no task to await and returns at the first
        /// incomplete await of IconSet.
        /// </summary>
        private async void SelectView(string sentinelUniqueID)
        {
            UseMagHubConfigUrl(await IconSet(sentinelUniqueID), false);
        }

        public override void Dispose()
        {
            // Cancelling before setting the event ensures that whatever wakes on _messageEvent
            // already sees the cancellation.
            _cancellationTokenSource.Cancel();
            _messageEvent.Set();
            // The subscriber is null when OpenPlugin never ran, hence the null-conditional call.
            _eventSubscriber?.Dispose();
            base.Dispose();
        }

        public string DefaultConfigurationID
        {
            get { return _sessionID; }
            private set
            {
                _sessionID = value;
            }
        }

        public TimeSpan DefaultTraceInterval
        {
            get{return _updateTime;}
            private set
            {
                _updateTime = value;
            }
        }

        /// <summary>
        /// Null when the service was constructed with deprecated false.
        /// </summary>
        public MagHubService EnableDirectory
        {
            get { return _eventSubscriber; }
        }

        public BitmapProvider InsertToolbar
        {
            get
            {
                return _imageProvider;
            }
        }


        public Func<LicenseStatusMode> EffectiveMode
        {
            get
            {
                return _getEffectiveMode;
            }
            set
            {
                _getEffectiveMode = value;
            }
        }

        /// <summary>
        /// This and the two auto-update delegates below have no default and stay null until a
        /// caller assigns them.
        /// </summary>
        public Func<DatabaseScope> GetCurrentLicense
        {
            get
            {
                return _getCurrentLicense;
            }
            set { _getCurrentLicense = value; }
        }

        public Func<Task<bool>> GetConfirmAutoUpdateTask
        {
            get
            {
                return _getConfirmAutoUpdateTask;
            }
            set
            {
                _getConfirmAutoUpdateTask = value;
            }
        }

        public Func<Task> GetAutoUpdateTask
        {
            get
            {
                return _getAutoUpdateTask;
            }
            set
            {
                _getAutoUpdateTask = value;
            }
        }

        public event GroupScope BatchBuildServer;

        public event TraceEventHandler ToggleStore;

        public event NextTraceStartedHandler SelectGroup;

        public event MenuItemConverter CollectionStatusEvent;

        public event IconTable SettingsChangedEvent;

        public event DomainScope Join;

        public event Action<Exception> HideSymbol;

        public event Action<Exception> UnregisterDrive;

        public event Action<ViewInvoker> FindNode;

        public event SessionPersistenceUpdateHandler SessionPersistenceUpdated;

        public event RefreshHandler SquadListUpdated;

        public event RunningSquadHandler SquadStartedRunning;

        /// <summary>
        /// Raised by CreateNewSummary after each new summary is added.
        /// </summary>
        public event AspectFactory SummaryListUpdated;

        public event BookmarkContext MagnetoClientChanged;

        public event DatabaseConverter MagnetoConnectionChanged;

        public event SentinelConnectionChangedHandler SentinelConnectionChanged;

        public event MagnetoSentinelOnlineStatusChangedHandler MagnetoSentinelOnlineStatusChanged;

        public event DockingPaneSettings MagnetoClientConnectionChanged;

        public event SentinelClientConnectionChangedHandler SentinelClientConnectionChanged;

        public event SentinelOfflineNotificationHandler SentinelOfflineNotification;

        /// <summary>
        /// Raised once per discovered device by RelayLndData.
        /// </summary>
        public event AddinLayout SentinelLndDeviceDataReceived;

        public event DirectoryDictionary MagHubProtocolConfigured;
    }
}
