using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using MagHubClient;
using MagHubShared;
using Remoting;
using Utils;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Settings.Server;

namespace CoreLib
{
    public partial class NetworkEventArgs : RemotableService, IPingServer, IDisposable
    {
        /// <summary>
        /// Lock-free add: combine onto a snapshot of the handler list and publish it only if no
        /// other thread replaced it in the meantime; otherwise retry with the value CompareExchange
        /// returned.
        /// </summary>
        public event AspectEventArgs MagHubMessageNeedsDisplayed
        {
            add
            {
                AspectEventArgs basseAspectEventArgs = _aspectEventArgs;
                AspectEventArgs compareAndswapAspectEventArgs;
                do
                {
                    compareAndswapAspectEventArgs = basseAspectEventArgs;
                    AspectEventArgs newAspectEventArgs = (AspectEventArgs)Delegate.Combine(compareAndswapAspectEventArgs, value);
                    // CompareExchange returns the value it found, so the loop exits exactly when
                    // that value still equals the snapshot the new list was built from.
                    basseAspectEventArgs = Interlocked.CompareExchange(ref this._aspectEventArgs, newAspectEventArgs, compareAndswapAspectEventArgs);
                } while (basseAspectEventArgs != compareAndswapAspectEventArgs);
            }
            // Remove uses the same compare-and-swap retry; removing a handler that was never added
            // leaves the list unchanged and the loop ends after one pass.
            remove
            {
                AspectEventArgs basseAspectEventArgs = _aspectEventArgs;
                AspectEventArgs compareAndswapAspectEventArgs;
                do
                {
                    compareAndswapAspectEventArgs = basseAspectEventArgs;
                    AspectEventArgs newAspectEventArgs = (AspectEventArgs)Delegate.Remove(compareAndswapAspectEventArgs, value);
                    basseAspectEventArgs = Interlocked.CompareExchange(ref this._aspectEventArgs, newAspectEventArgs, compareAndswapAspectEventArgs);
                } while (basseAspectEventArgs != compareAndswapAspectEventArgs);
            }
        }
        public event ActionService CloudConnectEnabled
        {
            add
            {
                ActionService basseActionService = _actionService;
                ActionService compareAndswapActionService;
                do
                {
                    compareAndswapActionService = basseActionService;
                    ActionService newActionService = (ActionService)Delegate.Combine(compareAndswapActionService, value);
                    basseActionService = Interlocked.CompareExchange(ref this._actionService, newActionService, compareAndswapActionService);
                } while (basseActionService != compareAndswapActionService);
            }
            remove
            {
                ActionService basseActionService = _actionService;
                ActionService compareAndswapActionService;
                do
                {
                    compareAndswapActionService = basseActionService;
                    ActionService newActionService = (ActionService)Delegate.Remove(compareAndswapActionService, value);
                    basseActionService = Interlocked.CompareExchange(ref this._actionService, newActionService, compareAndswapActionService);
                } while (basseActionService != compareAndswapActionService);
            }
        }
        public event AgentEnablementChangedHandler AgentEnablementChanged
        {
            add
            {
                AgentEnablementChangedHandler basseTreeNodeResolver = _treeNodeResolver;
                AgentEnablementChangedHandler compareAndswapTreeNodeResolver;
                do
                {
                    compareAndswapTreeNodeResolver = basseTreeNodeResolver;
                    AgentEnablementChangedHandler newTreeNodeResolver = (AgentEnablementChangedHandler)Delegate.Combine(compareAndswapTreeNodeResolver, value);
                    basseTreeNodeResolver = Interlocked.CompareExchange(ref this._treeNodeResolver, newTreeNodeResolver, compareAndswapTreeNodeResolver);
                } while (basseTreeNodeResolver != compareAndswapTreeNodeResolver);
            }
            remove
            {
                AgentEnablementChangedHandler basseTreeNodeResolver = _treeNodeResolver;
                AgentEnablementChangedHandler compareAndswapTreeNodeResolver;
                do
                {
                    compareAndswapTreeNodeResolver = basseTreeNodeResolver;
                    AgentEnablementChangedHandler newTreeNodeResolver = (AgentEnablementChangedHandler)Delegate.Remove(compareAndswapTreeNodeResolver, value);
                    basseTreeNodeResolver = Interlocked.CompareExchange(ref this._treeNodeResolver, newTreeNodeResolver, compareAndswapTreeNodeResolver);
                } while (basseTreeNodeResolver != compareAndswapTreeNodeResolver);
            }
        }
        public event ExceptionHandler CloudConnectExceptionEvent
        {
            add
            {
                ExceptionHandler basseOptionsTree = _optionsTree;
                ExceptionHandler compareAndswapOptionsTree;
                do
                {
                    compareAndswapOptionsTree = basseOptionsTree;
                    ExceptionHandler newOptionsTree = (ExceptionHandler)Delegate.Combine(compareAndswapOptionsTree, value);
                    basseOptionsTree = Interlocked.CompareExchange(ref this._optionsTree, newOptionsTree, compareAndswapOptionsTree);
                } while (basseOptionsTree != compareAndswapOptionsTree);
            }
            remove
            {
                ExceptionHandler basseOptionsTree = _optionsTree;
                ExceptionHandler compareAndswapOptionsTree;
                do
                {
                    compareAndswapOptionsTree = basseOptionsTree;
                    ExceptionHandler newOptionsTree = (ExceptionHandler)Delegate.Remove(compareAndswapOptionsTree, value);
                    basseOptionsTree = Interlocked.CompareExchange(ref this._optionsTree, newOptionsTree, compareAndswapOptionsTree);
                } while (basseOptionsTree != compareAndswapOptionsTree);
            }
        }
        public event ActivityDictionary ClientAutoUpdateEvent
        {
            add
            {
                ActivityDictionary basseActivityDictionary = _activityDictionary;
                ActivityDictionary compareAndswapActivityDictionary;
                do
                {
                    compareAndswapActivityDictionary = basseActivityDictionary;
                    ActivityDictionary newActivityDictionary = (ActivityDictionary)Delegate.Combine(compareAndswapActivityDictionary, value);
                    basseActivityDictionary = Interlocked.CompareExchange(ref this._activityDictionary, newActivityDictionary, compareAndswapActivityDictionary);
                } while (basseActivityDictionary != compareAndswapActivityDictionary);
            }
            remove
            {
                ActivityDictionary basseActivityDictionary = _activityDictionary;
                ActivityDictionary compareAndswapActivityDictionary;
                do
                {
                    compareAndswapActivityDictionary = basseActivityDictionary;
                    ActivityDictionary newActivityDictionary = (ActivityDictionary)Delegate.Remove(compareAndswapActivityDictionary, value);
                    basseActivityDictionary = Interlocked.CompareExchange(ref this._activityDictionary, newActivityDictionary, compareAndswapActivityDictionary);
                } while (basseActivityDictionary != compareAndswapActivityDictionary);
            }
        }
        /// <summary>
        /// Static, so every instance of this service reads and writes the same settings store.
        /// </summary>
        public static Seldevel.Settings.SettingStorage SettingStorage
        {
            get
            {
                return _sharedSettings;
            }
            private set
            {
                _sharedSettings = value;
            }
        }
        public ResourceFactory DnsResolver
        {
            get
            {
                return _resourceFactory;
            }
            set
            {
                _resourceFactory = value;
            }
        }
        public ActionCollection SetExceptionBundleSystemStates
        {
            get
            {
                return _actionCollection;
            }
            set
            {
                _actionCollection = value;
            }
        }
        private void ClearSymbol(Exception captionInstance)
        {
            if (HideSymbol != null)
            {
                HideSymbol(captionInstance);
            }
        }
        private void DeleteActivity(Exception captionInstance)
        {
            // Copy the delegate to a local first so a concurrent unsubscribe between the null
            // check and the call cannot cause a null invocation.
            Action<Exception> basseBubbleSaveException = UnregisterDrive;
            if (basseBubbleSaveException != null)
            {
                basseBubbleSaveException(captionInstance);
            }
        }
        /// <summary>
        /// Every hop event is forwarded; events flagged TraceComplete are also raised on the
        /// completion handler, so a completion subscriber sees them only through this path or
        /// AllocateSolution.
        /// </summary>
        protected virtual void NavigateCondition(ITraceEventArgs captionInstance)
        {
            if (BatchBuildServer != null)
            {
                BatchBuildServer(captionInstance);
            }
            // ToggleStore is read into a local here, unlike the BatchBuildServer check above, so the call cannot hit a
            // handler removed after the check.
            if (captionInstance.TraceComplete)
            {
                TraceEventHandler basseOnTraceComplete = ToggleStore;
                if (basseOnTraceComplete != null)
                {
                    basseOnTraceComplete(captionInstance);
                }
            }
        }
        protected virtual void UpdateOutline(INextTraceStartedEventArgs captionInstance)
        {
            if (SelectGroup != null)
            {
                SelectGroup(captionInstance);
            }
        }
        protected virtual void AllocateSolution(ITraceEventArgs captionInstance)
        {
            if (ToggleStore != null)
            {
                ToggleStore(captionInstance);
            }
        }
        protected ConcurrentDictionary<string, ViewInvoker> Collectors
        {
            get
            {
                return _collectors;
            }
            private set
            {
                _collectors = value;
            }
        }
        public SolutionConverter StatDefs => _solutionConverter;
        public string QuoteActivator
        {
            get
            {
                return Path.Combine(StubLoader.ProductInfo.AppDataFolder, StubToken.NavigateCondition(89796));
            }
        }
        public Seldevel.Settings.SettingStorage HideDatabase => _designLocalSettings;
        public void DisposeToolbar(Func<ToolboxStream> captionInstance)
        {
            _getToolboxStream = captionInstance;
        }
        public ICollection<ViewInvoker> PrintMemory()
        {
            return _outputProxyNodes.Values;
        }
        /// <summary>
        /// Resolution order matters: a parseable hub config URL wins; otherwise an exact match
        /// enables the cloud beta; otherwise a matching prefix goes to GenerateStub. Any other
        /// string is silently ignored.
        /// </summary>
        public void UseMagHubConfigUrl(string url, bool selfConfig)
        {
            MagHubConfigUrl result;
            if (MagHubConfigUrl.TryParse(url, out result))
            {
                // Settings are stored before the hub clients are refreshed so UpdateMagHubClients
                // reads the new URL.
                SettingStorage.UseMagHubConfigUrl(url);
                _eventSubscriber.UpdateMagHubClients(true);
                DirectoryDictionary basseDataStorageMagHubServerConfigurationChanged = MagHubProtocolConfigured;
                if (basseDataStorageMagHubServerConfigurationChanged != null)
                {
                    basseDataStorageMagHubServerConfigurationChanged(new MaghubProtocolConfiguredArgs
                    {
                        SelfConfiguredMagneto = selfConfig
                    });
                }
                return;
            }
            // Checked before the StartsWith test below, because the exact value also satisfies
            // that prefix and would otherwise take the GenerateStub path.
            if (url.Equals(StubToken.NavigateCondition(8785)))
            {
                // Enabling the cloud beta is refused while magneto mode is on; the exception
                // reaches the caller synchronously.
                if (IsMagnetoEnabled())
                {
                    throw new CloudConnectConfigException(StubToken.NavigateCondition(89829));
                }
                // The task runs without being awaited; failures are routed to DeployGroup instead
                // of the caller.
                SolutionEditorBitmapScope.UpdateOutline(this.ActivateMagneto(url), new Action<Exception>(ExtractToolbox));
                return;
            }
            if (url.StartsWith(StubToken.NavigateCondition(8785)))
            {
                SolutionEditorBitmapScope.UpdateOutline(this.EnableCloudConnectFromLicense(url), new Action<Exception>(ShowRegistry));
                return;
            }
        }
        public CloudConnectBetaStatusChangedArgs IsCloudConnectBetaEnabled()
        {
            CloudServerSettings blackberryCloudServerSettings = SettingStorage.GetServerSettings().CloudServerSettings;
            return new CloudConnectBetaStatusChangedArgs
            {
                Enabled = blackberryCloudServerSettings.IsCloudConnectBetaEnabled()
            };
        }
        public Task<bool> TestCloudConnectConnection()
        {
            return ClientBase.TestWebSockets(StubToken.NavigateCondition(89894));
        }
        public bool IncreaseReference()
        {
            return SettingStorage.BetaExpired;
        }
        /// <summary>
        /// The first exception is thrown and caught only so it carries a stack trace; the bundle is
        /// built from a separate, never-thrown instance.
        /// </summary>
        public ExceptionBundle CreateSupportTicketExceptionBundle()
        {
            EmptySupportException ex = new EmptySupportException();
            try
            {
                throw (ex);
            }
            catch
            {
            }
            ExceptionBundle s = new ExceptionBundle(new EmptySupportException());
            // The property is read once into a local so a concurrent reset cannot null it between
            // the check and the call.
            var z = SetExceptionBundleSystemStates;
            if (z != null)
            {
                z(s);
            }
            return s;
        }
        public byte[] GetMasterDataFileCopy()
        {
            return snippet.MasterStorage.ExportData();
        }
        private void ReplaceStub(string captionInstance)
        {
            SearchPane(captionInstance, SessionPersistenceUpdateType.NewSessionPersisted);
        }
        private void CloseStream(string captionInstance)
        {
            SearchPane(captionInstance, SessionPersistenceUpdateType.SessionDeleted);
        }
        /// <summary>
        /// Closes every collector found for the given session IDs; IDs with no live collector are
        /// skipped. The returned status is not inspected.
        /// </summary>
        private void EnablePage(List<string> captionInstance)
        {
            using (List<string>.Enumerator basseEnumerator = captionInstance.GetEnumerator())
            {
                while (basseEnumerator.MoveNext())
                {
                    string captionString = basseEnumerator.Current;
                    ViewInvoker bbeViewInvoker = this.CopyDatabase(captionString);
                    if (bbeViewInvoker != null)
                    {
                        CollectorStatus dctCollectorStatus = bbeViewInvoker.Close(false);
                    }
                }
            }
        }
        private void SearchPane(string captionInstance, SessionPersistenceUpdateType uriPosition)
        {
            SessionPersistenceUpdateHandler basseSessionPersistenceUpdate = SessionPersistenceUpdated;
            if (basseSessionPersistenceUpdate != null)
            {
                basseSessionPersistenceUpdate(new SessionPersistenceUpdateArgs
                {
                    UpdateType = uriPosition,
                    SessionID = captionInstance
                });
            }
        }
        public string GetCustomDataFolder()
        {
            return SettingStorage.GetServerSettings().DatabaseFolder;
        }
        /// <summary>
        /// An empty ID is replaced by ProjectInfo.captionInstance before lookup; a null ID is
        /// passed through unchanged. Returns null when no configuration matches.
        /// </summary>
        public IBaseConfiguration GetConfiguration(string configID)
        {
            if (string.Equals(configID, string.Empty))
            {
                configID = ProjectInfo.captionInstance;
            }
            ServerConfiguration blackberryServerConfiguration = SettingStorage.GetServerConfiguration(configID);
            if (blackberryServerConfiguration != null)
            {
                return blackberryServerConfiguration;
            }
            return null;
        }
        public string GetDefaultConfigID()
        {
            return DefaultConfigurationID;
        }
        public TimeSpan GetDefaultTraceInterval()
        {
            return DefaultTraceInterval;
        }
        /// <summary>
        /// Builds a collector, wires all of its events to this service, and registers it before any
        /// mode-specific checks run. A magneto or sentinel collector with a missing ID therefore
        /// throws only after it is already in a dictionary and the creation event has fired.
        /// </summary>
        private ViewInvoker ShowStore(CollectorMode captionInstance, string uriPosition = null, long variableHeader = 0L, string childUserData = null, string firstName = null, long syncObjectList = 0L)
        {
            ViewInvoker bbeViewInvoker = new ViewInvoker(configID => SettingStorage.GetServerConfiguration(configID).Engine, _imageProvider, base.Transport, captionInstance, uriPosition, variableHeader);
            bbeViewInvoker.TraceInterval = DefaultTraceInterval;
            bbeViewInvoker.SetConfiguration(DefaultConfigurationID);
            bbeViewInvoker.BatchBuildServer += UncheckDialog;
            bbeViewInvoker.TraceHopEvent += NavigateCondition;
            bbeViewInvoker.HideSymbol += UpdateOutline;
            bbeViewInvoker.InsertToolbar += AllocateSolution;
            bbeViewInvoker.UnregisterDrive += ClearSymbol;
            bbeViewInvoker.FindNode += DeleteActivity;
            bbeViewInvoker.ConfigurationChanged += Check;
            bbeViewInvoker.TraceIntervalChanged += QuoteTemplate;
            bbeViewInvoker.FinalHopOnlyChanged += TestFile;
            bbeViewInvoker.ToggleStore += FormatCondition;
            // Sentinel collectors go to _outputProxyNodes, all others to Collectors. TryAdd silently keeps the
            // existing entry on a duplicate CollectorID.
            if (captionInstance == CollectorMode.Sentinel)
            {
                _outputProxyNodes.TryAdd(bbeViewInvoker.CollectorID, bbeViewInvoker);
            }
            else
            {
                Collectors.TryAdd(bbeViewInvoker.CollectorID, bbeViewInvoker);
            }
            // Magneto routes start registration at -1; every other mode starts at 0.
            if (captionInstance == CollectorMode.Magneto)
            {
                bbeViewInvoker.Entities.Routes.RegisterPackage(-1L);
            }
            else
            {
                bbeViewInvoker.Entities.Routes.RegisterPackage(0L);
            }
            Action<ViewInvoker> basseCollectorCreated = FindNode;
            if (basseCollectorCreated != null)
            {
                basseCollectorCreated(bbeViewInvoker);
            }
            // A magneto collector needs both the sentinel and the magneto ID; a sentinel collector
            // needs only the sentinel ID.
            if (captionInstance == CollectorMode.Magneto)
            {
                if (string.IsNullOrEmpty(firstName))
                {
                    throw new Exception(StubToken.NavigateCondition(90005));
                }
                if (string.IsNullOrEmpty(childUserData))
                {
                    throw new Exception(StubToken.NavigateCondition(90130));
                }
                bbeViewInvoker.SentinelID = firstName;
                bbeViewInvoker.HubSentinelID = syncObjectList;
                bbeViewInvoker.MagnetoID = childUserData;
                _eventSubscriber.SetupCollectorAsMagneto(bbeViewInvoker);
            }
            else if (captionInstance == CollectorMode.Sentinel)
            {
                if (string.IsNullOrEmpty(firstName))
                {
                    throw new Exception(StubToken.NavigateCondition(90253));
                }
                bbeViewInvoker.SentinelID = firstName;
                bbeViewInvoker.HubSentinelID = syncObjectList;
                _eventSubscriber.SetupCollectorAsSentinel(bbeViewInvoker);
            }
            return bbeViewInvoker;
        }
        /// <summary>
        /// Configuration and interval changes both re-save the collector's squad session row
        /// through ListToolbox.
        /// </summary>
        private void Check(IConfigurationChangedArgs captionInstance)
        {
            ViewInvoker bbeViewInvoker = this.AttachConnection(captionInstance.CollectorID);
            if (bbeViewInvoker != null)
            {
                ListToolbox(bbeViewInvoker);
            }
        }
        private void QuoteTemplate(ITraceIntervalChangedArgs captionInstance)
        {
            ViewInvoker bbeViewInvoker = this.AttachConnection(captionInstance.CollectorID);
            if (bbeViewInvoker != null)
            {
                ListToolbox(bbeViewInvoker);
            }
        }
        private void TestFile(IFinalHopOnlyChangedArgs captionInstance)
        {
            ViewInvoker bbeViewInvoker = this.AttachConnection(captionInstance.CollectorID);
            if (bbeViewInvoker != null)
            {
                bbeViewInvoker.RegisterPackage.RegisterTextFile(!bbeViewInvoker.IsTracingFullRoute);
            }
        }
        public bool HasAnyCollectors()
        {
            ConcurrentDictionary<string, ViewInvoker> bbcConcurrentDictionaryStringBbe = Collectors;
            if (bbcConcurrentDictionaryStringBbe == null)
            {
                return false;
            }
            return bbcConcurrentDictionaryStringBbe.Count > 0;
        }
        public void ThrowTextException()
        {
            try
            {
                throw new Exception(StubToken.NavigateCondition(90380));
            }
            catch (Exception basseException_)
            {
                HideSymbol(basseException_);
            }
        }
        public int CollectorCount()
        {
            ConcurrentDictionary<string, ViewInvoker> bbcConcurrentDictionaryStringBbe = Collectors;
            if (bbcConcurrentDictionaryStringBbe == null)
            {
                return 0;
            }
            return bbcConcurrentDictionaryStringBbe.Count;
        }
        public int RunningCollectorCount()
        {
            ConcurrentDictionary<string, ViewInvoker> bbcConcurrentDictionaryStringBbe = Collectors;
            if (bbcConcurrentDictionaryStringBbe == null)
            {
                return 0;
            }
            return bbcConcurrentDictionaryStringBbe.Count(captionKeyValuePair => captionKeyValuePair.Value.IsRunning());
        }
        /// <summary>
        /// Writes the collector's current state to squad storage. Non-sentinel collectors are
        /// skipped while _pluginManager is unset; sentinel ones always use _solutionManager, so _solutionManager must be set before any
        /// sentinel collector saves.
        /// </summary>
        private void ListToolbox(ViewInvoker captionInstance)
        {
            if (captionInstance.axq != CollectorMode.Sentinel && _pluginManager == null)
            {
                return;
            }
            // The squad DB ID comes from _solutionManager for sentinel collectors and from _pluginManager for all others.
            int num = (captionInstance.axq != CollectorMode.Sentinel) ? _pluginManager.DbID : _solutionManager.DbID;
            SquadSession blackberrySquadSession = new SquadSession
            {
                ConfigID = (captionInstance.ConfigurationID ?? Guid.Empty.ToString()),
                TraceInterval = (int)captionInstance.GetTraceInterval().TotalMilliseconds,
                SquadDbID = num,
                SessionID = captionInstance.SessionID,
                RunningState = ((captionInstance.Status == CollectorStatus.Running) ? 1 : 0)
            };
            if (captionInstance.Status == CollectorStatus.AdminPaused)
            {
                blackberrySquadSession.RunningState = 2;
            }
            snippet.MasterStorage.SquadStorage.CloneFile(blackberrySquadSession);
        }
        public ICollector GetCollectorByID(string collectorID)
        {
            if (collectorID != null)
            {
                return this.AttachConnection(collectorID);
            }
            return null;
        }
        public Task<ICollector> GetCollectorByIDAsync(string collectorID)
        {
            return Task<ICollector>.FromResult(GetCollectorByID(collectorID));
        }
        public string GetCollectorIDBySessionID(string sessionID)
        {
            ViewInvoker bbeViewInvoker = IncreaseCommand(sessionID);
            if (bbeViewInvoker == null)
            {
                return null;
            }
            return bbeViewInvoker.CollectorID;
        }
        public ViewInvoker CopyDatabase(string captionInstance)
        {
            return IncreaseCommand(captionInstance);
        }
        public string CreateNewTrace(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            return this.RemoveGroup(targetDescription, targetIP, targetHostname, configID, traceInterval, newSessionID, 0L, CollectorMode.Local, null, null, 0L, autoStart).CollectorID;
        }
        public Task<string> CreateNewTraceAsync(string targetDescription, IPAddress targetIP, string targetHostname, string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            return Task<string>.FromResult(CreateNewTrace(targetDescription, targetIP, targetHostname, configID, traceInterval, newSessionID, autoStart));
        }
        /// <summary>
        /// Positional parameters: description, IP, hostname, config ID, interval, session ID, hub
        /// session ID, mode, magneto ID, sentinel ID, hub sentinel ID, auto-start.
        /// </summary>
        private ViewInvoker RemoveGroup(string captionInstance, IPAddress uriPosition, string variableHeader, string childUserData, TimeSpan firstName, string syncObjectList, long currentPath, CollectorMode parentColor, string activeNames, string parentSyncObject, long propStoreList, bool currentSyncObject)
        {
            // For local mode, any stored session with the same ID is deleted first so the new one
            // replaces it instead of clashing with it.
            if (!string.IsNullOrEmpty(syncObjectList) && IsPersistenceInitialized())
            {
                if (parentColor == CollectorMode.Local)
                {
                    DeleteSession(syncObjectList);
                }
            }
            ViewInvoker bbeViewInvoker = ShowStore(parentColor, syncObjectList, currentPath, activeNames, parentSyncObject, propStoreList);
            if (childUserData != null)
            {
                bbeViewInvoker.SetConfiguration(childUserData);
            }
            // Trimmed after the collector is built, but before it is persisted and resolved.
            captionInstance = captionInstance.Trim();
            // A zero interval means "keep the default"; it is not applied.
            if (firstName != default(TimeSpan))
            {
                bbeViewInvoker.TraceInterval = firstName;
            }
            if (IsPersistenceInitialized())
            {
                ActionStack traceSession = snippet.AllocateSolution(bbeViewInvoker.SessionID, captionInstance, activeNames, parentSyncObject, propStoreList, currentPath, parentColor, !bbeViewInvoker.IsTracingFullRoute);
                // The original target is the description up to its first space; with no space the
                // whole description is used.
                traceSession.OriginalTarget = captionInstance.Split(new char[] { ' ' }, 2).FirstOrDefault();
                DynamicDnsMode updateMode;
                // Sessions for remote collector modes are always persisted locally; local sessions
                // follow the ad-hoc setting and otherwise persist only when forced.
                if ((parentColor == CollectorMode.Sentinel) || (parentColor == CollectorMode.Magneto))
                {
                    traceSession.ExtractTemplate(SessionPersistenceMode.PersistLocally);
                }
                else
                {
                    SessionPersistenceMode adHocMode = SettingStorage.GetServerSettings().AdHocSettings.StartNewSessionsAdHocMode ? SessionPersistenceMode.PersistLocally : SessionPersistenceMode.OnlyForcePersisted;
                    traceSession.ExtractTemplate(adHocMode);
                }
                updateMode = (DynamicDnsMode)SettingStorage.GetServerSettings().DynamicDnsSettings.UpdateMode;
                traceSession.PrintAddin(updateMode);
                bbeViewInvoker.AggregateRequests = traceSession.AggregateSampleRequests;
                bbeViewInvoker.ExtractTemplate(traceSession);
                bbeViewInvoker.ResolveStream(captionInstance, uriPosition, variableHeader);
                if ((parentColor == CollectorMode.Sentinel) || (parentColor == CollectorMode.Magneto))
                {
                    // Holds the entities lock while cloning so a collector update cannot change
                    // them halfway through.
                    lock (bbeViewInvoker.Entities)
                    {
                        var dqr = traceSession.CloneFile(bbeViewInvoker.Entities, bbeViewInvoker.Hosts, true);
                    }
                }
            }
            // The collector starts before its state is saved, so the stored RunningState reflects
            // the start.
            if (currentSyncObject)
            {
                CollectorStatus dqs = bbeViewInvoker.Start();
            }
            ListToolbox(bbeViewInvoker);
            // Sentinel collectors are never handed to the tree helper; both branches return the
            // same collector.
            if (parentColor != CollectorMode.Sentinel)
            {
                TreeNodeHelper treeNodeHelper = beansEditor;
                if (treeNodeHelper != null)
                {
                    treeNodeHelper.RegisterPackage(bbeViewInvoker, bbeViewInvoker.TargetHost, 0);
                }
                return bbeViewInvoker;
            }
            return bbeViewInvoker;
        }
        public string LoadSession(string sessionID)
        {
            ViewInvoker bbeViewInvoker = ResolveStream(sessionID, true);
            if (bbeViewInvoker != null)
            {
                return bbeViewInvoker.CollectorID;
            }
            return null;
        }
        /// <summary>
        /// Looks up a session ID in three places in order: live collectors, stored sessions, then a
        /// bare stored target. Throws when persistence is not initialized.
        /// </summary>
        private ViewInvoker ResolveStream(string captionInstance, bool uriPosition = true)
        {
            if (!IsPersistenceInitialized())
            {
                throw new Exception(StubToken.NavigateCondition(90437));
            }
            // Both dictionaries are searched; a session that is already live is returned as is,
            // without reloading.
            foreach (KeyValuePair<string, ViewInvoker> bbeKeyValuePairStringBbe in Collectors.Concat(_outputProxyNodes))
            {
                if (string.Equals(bbeKeyValuePairStringBbe.Value.SessionID, captionInstance))
                {
                    return bbeKeyValuePairStringBbe.Value;
                }
            }
            ActionStack blackberrySession = snippet.UpdateOutline(captionInstance, false);
            if (blackberrySession != null)
            {
                if (blackberrySession.CollectorMode == CollectorMode.Sentinel)
                {
                    SentinelClient sentinelClient = _eventSubscriber?.SentinelClient;
                    string localSentinelID = sentinelClient == null ? ProjectInfo.captionInstance : sentinelClient.SentinelUniqueID;
                    // A stored sentinel or magneto session owned by a different local identity is
                    // not loaded here and yields null. With no client, ProjectInfo.captionInstance
                    // is compared instead.
                    if (DeploymentToken.NavigateCondition(blackberrySession.SentinelID, localSentinelID))
                    {
                        return null;
                    }
                }
                if (blackberrySession.CollectorMode == CollectorMode.Magneto)
                {
                    MagnetoClient magnetoClient = _eventSubscriber?.MagnetoClient;
                    string localMagnetoID = magnetoClient == null ? ProjectInfo.captionInstance : magnetoClient.MagnetoUniqueID;
                    if (DeploymentToken.NavigateCondition(blackberrySession.MagnetoID, localMagnetoID))
                    {
                        return null;
                    }
                }
                ViewInvoker bbeViewInvoker = ShowStore(blackberrySession.CollectorMode, blackberrySession.SessionID, blackberrySession.HubSessionID, blackberrySession.MagnetoID, blackberrySession.SentinelID, blackberrySession.HubSentinelID);
                bbeViewInvoker.AggregateRequests = blackberrySession.AggregateSampleRequests;
                bbeViewInvoker.UncheckDialog(blackberrySession);
                // The uriPosition flag controls only whether the loaded state is saved back
                // immediately.
                if (uriPosition)
                {
                    ListToolbox(bbeViewInvoker);
                }
                // A stored aggregate request is applied when present; otherwise AddResource runs
                // only when performer is set.
                GroupEventArgs blackberryAggregateSampleRequest = blackberrySession.AggregateSampleRequests.RegisterPackage(bbeViewInvoker.RegisterPackage.DbID, bbeViewInvoker.UpdateOutline.AggregationBucketSize);
                if (blackberryAggregateSampleRequest != null)
                {
                    bbeViewInvoker.ShowStore(blackberryAggregateSampleRequest);
                }
                else if (performer)
                {
                    AddResource(bbeViewInvoker);
                }
                if (blackberrySession.CollectorMode != CollectorMode.Sentinel)
                {
                    TreeNodeHelper treeNodeHelper = beansEditor;
                    if (treeNodeHelper != null)
                    {
                        treeNodeHelper.RegisterPackage(bbeViewInvoker, bbeViewInvoker.TargetHost, 0);
                    }
                }
                // Full-route tracing is forced unless the license is Professional and the session
                // was saved as final-hop-only.
                bbeViewInvoker.AdjustRoute(EffectiveMode() != LicenseStatusMode.Professional || !blackberrySession.FinalHopOnly, VectorSite.captionInstance);
                return bbeViewInvoker;
            }
            // No stored session: fall back to a stored target string. If none exists either, the
            // leftover master-storage entry is removed and null is returned.
            string text = snippet.HideSymbol(captionInstance);
            if (string.IsNullOrEmpty(text))
            {
                snippet.MasterStorage.FlushSession(captionInstance);
                return null;
            }
            string text2 = string.Empty;
            ConfigProvider clientInfo = ConfigProvider.PrintAddin(text, false);
            IPAddress iPAddress;
            // A target that is not an IP literal is created with a fixed placeholder address and
            // its hostname. Both paths use a 2500 ms interval and do not auto-start.
            if (IPAddress.TryParse(text, out iPAddress))
            {
                text2 = this.CreateNewTrace(clientInfo.AllocateSolution, iPAddress, clientInfo.Hostname, string.Empty, TimeSpan.FromMilliseconds(2500.0), captionInstance, false);
            }
            else
            {
                text2 = this.CreateNewTrace(clientInfo.AllocateSolution, IPAddress.Parse(StubToken.NavigateCondition(90562)), clientInfo.Hostname, string.Empty, TimeSpan.FromMilliseconds(2500.0), captionInstance, false);
            }
            if (string.IsNullOrEmpty(text2))
            {
                return null;
            }
            // CreateNewTrace always creates a local collector, which lives in Collectors, so the
            // indexer finds it.
            return Collectors[text2];
        }
        /// <summary>
        /// A collector reaching Closed is removed from its dictionary and its squad row is deleted;
        /// any other status just re-saves the row.
        /// </summary>
        public void UncheckDialog(ICollectorStatusEventArgs captionInstance, ViewInvoker uriPosition)
        {
            if (captionInstance.NewStatus == CollectorStatus.Closed)
            {
                if (uriPosition.axq != CollectorMode.Sentinel)
                {
                    // The squad row is deleted only if this call removed the entry, so a duplicate
                    // Closed event does not delete twice.
                    if (Collectors.TryRemove(captionInstance.CollectorID, out _))
                    {
                        if (_pluginManager != null)
                        {
                            snippet.MasterStorage.SquadStorage.PrintAddin(uriPosition.SessionID, _pluginManager.DbID);
                        }
                    }
                }
                else
                {
                    _outputProxyNodes.TryRemove(captionInstance.CollectorID, out _);
                    snippet.MasterStorage.SquadStorage.PrintAddin(uriPosition.SessionID, _solutionManager.DbID);
                }
            }
            else
            {
                ListToolbox(uriPosition);
            }
            // Status changes of sentinel collectors are never raised to outside subscribers.
            if (uriPosition.axq != CollectorMode.Sentinel)
            {
                MenuItemConverter basseOnCollectorChanged = CollectionStatusEvent;
                if (basseOnCollectorChanged != null)
                {
                    basseOnCollectorChanged(captionInstance);
                    return;
                }
            }
        }
        public void StartFlexMigration(bool bEnabled)
        {
            snippet.Join(bEnabled);
        }
        public void SaveCsv(string collectorID, Stream csvDataStream, bool wideFormat = false, string dateFormat = "u", ContextHelper focusRange = null)
        {
            // An unknown collector ID makes AttachConnection's result null and the call throws
            // here.
            this.AttachConnection(collectorID).ConnectPath(csvDataStream, wideFormat, dateFormat, focusRange);
        }
        public IProgressInfo CreateProgressInfo()
        {
            ProgressInfo blackberryProgressInfo = new ProgressInfo(base.Transport);
            // The registry is locked because progress objects can be created from several threads
            // at once.
            lock (_notificationProgressInfos)
            {
                _notificationProgressInfos.Add(blackberryProgressInfo.LoaderID, blackberryProgressInfo);
            }
            blackberryProgressInfo.CurrentOperationsCompleted += NavigateCondition;
            // Cancelling the token runs UpdateOutline; it is registered after the object is added
            // so the callback can find it.
            blackberryProgressInfo.CancelTokenSource.Token.Register(UpdateOutline);
            return blackberryProgressInfo;
        }
    }
}
