using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Settings;
using Seldevel.Persistence;
using Seldevel.Model;

namespace CoreLib
{
	/// <summary>
	/// Represents a trace session tab and the collector attached to it.
	/// </summary>
	public class DiskEventArgs : EmulatorSite
	{
		/// <summary>
		/// Event which gets fired when IsVisible property has changed.
		/// </summary>
		public event MemorySettings DisableNetwork;
		/// <summary>
		/// Event which gets fired when the ConnectionStatus has changed.
		/// </summary>
		public event MenuItemConverter ProcessVector;
		/// <summary>
		/// Event which gets fired when the persistence mode has changed.
		/// </summary>
		public event Action<SessionPersistenceMode> ReduceConfig;
		/// <summary>
		/// Event which gets fired when a Hop event occurs.
		/// </summary>
		public event GroupScope PrintCondition;
		/// <summary>
		/// Event which gets fired when host name is resolved.
		/// </summary>
		public event HostNameResolvedHandler ConnectPlugin;
		/// <summary>
		/// Event which gets fired when target host has changed.
		/// </summary>
		public event FileService UnregisterDrive;
		/// <summary>
		/// Event which gets fired when configuration has changed.
		/// </summary>
		public event Action<IConfigurationChangedArgs> FindNode;
		/// <summary>
		/// Event which gets fired when trace interval has changed.
		/// </summary>
		public event MemoryTree HideVector;
		/// <summary>
		/// Event which gets fired when there is need to pass a notice to the user interface.
		/// </summary>
		public event Action<string> SearchView;
		/// <summary>
		/// Event which gets fired once a collector has been attached to this session.
		/// </summary>
		public event Action ShowSelection;

		/// <summary>
		/// License service.
		/// </summary>
		public ILicenseService captionInstance;

		private VectorHelper tgvmCollection;
		private bool isVisible = true;
		private bool ganttChartWasLive;
		private ActivatorLoader uiThreadRunner;
		private ICollector collector;
		private TimeSpan traceInterval;
		private SessionPersistenceMode? cachedPersistentMode;
		private string configurationID;
		private ProjectHelper traceGraphViewModel;
		private SessionPersistenceMode? persistenceMode;

		/// <summary>
		/// Initializes an instance of <see cref="DiskEventArgs" /> class.
		/// </summary>
		/// <param name="iplocProvider">Ping server.</param>
		/// <param name="licenseService">License service.</param>
		/// <param name="displaySettings">Display settings.</param>
		/// <param name="generalSettings">General settings</param>
		/// <param name="referenceFactory">Reference factory of probe protocol types and preset traces.</param>
		/// <param name="uiThreadRunner">Encapsulates the user interface's thread and runs delegates on it.</param>
		public DiskEventArgs(IPingServer iplocProvider, ILicenseService licenseService, DisplaySettings displaySettings,
			GeneralSettings generalSettings, MethodService referenceFactory, ActivatorLoader uiThreadRunner)
			: base(iplocProvider, displaySettings, generalSettings)
		{
			UIThreadRunner = uiThreadRunner;
			_controller = iplocProvider;
			captionInstance = licenseService;
			ColDefs = referenceFactory.Copy();
			DefaultColDefs = referenceFactory;
			TraceGraphViewModel = new ProjectHelper(this, referenceFactory, null, 1f);
			TraceGraphViewModel.GetTargetHost = GetTargetHostImpl;
			TraceGraphViewModel.HostHasTimegraph = IsTraceGraphInRange;
			TraceGraphViewModel.AllocateSolution += OnSolutionCollectionException;
			TgvmCollection = new VectorHelper(_controller, this, false, captionInstance.GetCurrent().EffectiveMode);
			TgvmCollection.RegisterPackage += OnTgvmCollectionStatusFatalityOccurred;
			TgvmCollection.UpdateOutline += OnTgvmCollectionUpdateOutline;
			TgvmCollection.mc = InsertInDatabase;
			Records.CleanComponent += OnSelectionChange;
			traceInterval = _controller.GetDefaultTraceInterval();
		}

		/// <summary>
		/// Encapsulates the user interface's thread and runs delegates on it.
		/// </summary>
		public ActivatorLoader UIThreadRunner
		{
			get { return uiThreadRunner; }
			private set { uiThreadRunner = value; }
		}

		/// <summary>
		/// Gets data set that was assigned to the current tab.
		/// </summary>
		public override VectorHelper TgvmCollection
		{
			get { return tgvmCollection; }
			protected set { tgvmCollection = value; }
		}

		/// <summary>
		/// Gets a value indicating whether this tab is currently being viewed.
		/// </summary>
		public bool IsVisible
		{
			get { return isVisible; }
			set
			{
				if (isVisible == value)
					return;
				
				// Each change of visibility is handled once; when the tab is hidden, the
				// live-scrolling state is saved so it can be restored when the tab is shown again.
				isVisible = value;
				
				if (isVisible)
				{
					// Live scrolling is only turned back on if it was on when the tab was hidden.
					// If the tab was hidden while scrolling was off, it stays off.
					if (ganttChartWasLive)
						Records.IsLiveScrolling = true;
				}
				else
				{
					ganttChartWasLive = Records.IsLiveScrolling;
				}

				// DisableNetwork is raised only on a real change, because the early return above
				// skips setting the same value twice.
				if (DisableNetwork != null)
					DisableNetwork(isVisible);
			}
		}

		/// <summary>
		/// Gets the target host associated with this tab.
		/// </summary>
		public IHost TargetHost
		{
			get { return collector?.TargetHost; }
		}

		/// <summary>
		/// Gets the target IP address.
		/// </summary>
		public IPAddress TargetIP
		{
			get { return TargetHost?.IPAddress; }
		}

		/// <summary>
		/// Gets the target name originally specified.
		/// </summary>
		public string OriginalTarget
		{
			get { return collector?.OriginalTarget; }
		}

		/// <summary>
		/// Gets the current connection status.
		/// </summary>
		public CollectorStatus Status
		{
			// Without an attached collector the status reads as Uninitialized rather than
			// throwing.
			get { return collector?.GetStatus() ?? CollectorStatus.Uninitialized; }
		}

		/// <summary>
		/// Gets configuration being used by this tab.
		/// </summary>
		/// <returns>Configuration name.</returns>
		public string OpenPlugin()
		{
			return collector?.GetConfigurationName();
		}

		/// <summary>
		/// Get configuration being used by this tab (async version).
		/// </summary>
		/// <returns>Configuration name.</returns>
		public Task<string> UncheckQueue()
		{
			// Returns a null task, not a task holding null, when no collector is attached. Callers
			// that await it directly will get a NullReferenceException.
			return collector?.GetConfigurationNameAsync();
		}

		/// <summary>
		/// Gets a value indicating whether the connection is running.
		/// </summary>
		public bool IsRunning
		{
			get { return collector != null && collector.GetStatus() == CollectorStatus.Running; }
		}

		/// <summary>
		/// Gets a value indicating whether a collector is attached.
		/// </summary>
		public bool HasCollector
		{
			get { return collector != null; }
		}

		/// <summary>
		/// Gets a value indicating whether the connection is idle.
		/// </summary>
		public bool IsIdle
		{
			get { return !IsRunning;  }
		}
		
		/// <summary>
		/// Gets a value indicating whether the target is an IPV6 address.
		/// </summary>
		public bool TargetIsIPV6
		{
			get { return TargetIP != null && TargetIP.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6; }
		}

		/// <summary>
		/// Sets the configuration name.
		/// </summary>
		/// <param name="value">Name of new configuration</param>
		public override void AllocateSolution(string value)
		{
			// The configuration ID is stored even without a collector, so UpdateOutline returns it
			// and OpenSolution can push it to a collector in the default status.
			configurationID = value;
			if (HasCollector)
				collector.SetConfiguration(value);
		}

		/// <summary>
		/// Gets the trace interval.
		/// </summary>
		/// <returns>Trace interval.</returns>
		public override TimeSpan RegisterPackage()
		{
			return traceInterval;
		}

		/// <summary>
		/// Sets the trace interval.
		/// </summary>
		/// <param name="value">Trace interval.</param>
		public override void ExtractTemplate(TimeSpan value)
		{
			// The local interval is updated before the collector call, so it keeps the new value
			// even if the collector throws.
			traceInterval = value;
			if (HasCollector)
			{
				try
				{
					collector.SetTraceInterval(value);
				}
				catch (Exception ex)
				{
					// A failure to set the interval is routed to the same handler as view model
					// failures instead of propagating to the caller.
					OnSolutionCollectionException(ex);
				}
			}
		}

		/// <summary>
		/// Sets persistence mode.
		/// </summary>
		/// <param name="value">Persistence mode.</param>
		public async Task AddResource(SessionPersistenceMode value)
		{
			// With a collector, only the collector is updated and the cached value is refreshed
			// later by FreeLine or the change event. Without one, the mode is held until
			// DeployGroup applies it and clears it.
			if (HasCollector)
				await collector.SetPersistenceMode(value);
			else
				CachedPersistentMode = persistenceMode = value;
		}

		/// <summary>
		/// Gets its collector ID.
		/// </summary>
		public string CollectorID
		{
			get { return collector?.CollectorID; }
		}

		/// <summary>
		/// Gets its collector, may be null if no valid connection has been established.
		/// </summary>
		public ICollector Collector
		{
			get { return collector; }
		}
		
		/// <summary>
		/// Gets persistence mode.
		/// </summary>
		/// <returns>Persistence mode.</returns>
		public async Task<SessionPersistenceMode?> FreeLine()
		{
			// The field is copied to a local so that a concurrent QuoteTextFile that clears it
			// cannot null the reference between the check and the await.
			var collector = this.collector;
			if (collector != null)
			{
				// Each successful read from the collector also refreshes CachedPersistentMode.
				return CachedPersistentMode = await collector.GetPersistenceModeAsync();
			}
			// Without a collector this returns the pending mode set by AddResource, or null if
			// none is pending.
			return persistenceMode;
		}
		
		/// <summary>
		/// Gets cached persistent mode.
		/// </summary>
		public SessionPersistenceMode? CachedPersistentMode
		{
			get { return cachedPersistentMode; }
			private set { cachedPersistentMode = value; }
		}

		/// <summary>
		/// Gets the configuration ID.
		/// </summary>
		/// <returns>Configuration ID.</returns>
		public override string UpdateOutline()
		{
			return configurationID;
		}

		/// <summary>
		/// gets its trace graph view model.
		/// </summary>
		public ProjectHelper TraceGraphViewModel
		{
			get { return traceGraphViewModel; }
			private set { traceGraphViewModel = value; }
		}

		/// <summary>
		/// Gets its session ID.
		/// </summary>
		public string SessionID
		{
			get { return collector?.SessionID; }
		}

		/// <summary>
		/// Determines if this session has been persisted to a file/database.
		/// </summary>
		/// <returns>Value indicating whether the session has been persisted.</returns>
		public bool EnableStore()
		{
			// Throws NullReferenceException when no collector is attached; there is no
			// HasCollector guard here.
			return collector.HasBeenPersisted();
		}

		/// <summary>
		/// The iteration GUID is ignored; the host is registered with the trace graph and its graph
		/// ID is returned.
		/// </summary>
		int InsertInDatabase(IHost host, string iterationGuid)
		{
			return BatchBuildStub(host);
		}

		void OnTgvmCollectionUpdateOutline(ActionInvoker set)
		{
			// Handles an outline update from the data set collection. When no time graphs remain,
			// the interaction mode is moved out of childUserData, or live scrolling is turned on
			// for the default mode.
			TraceGraphViewModel.ToggleStore();
			if (!TgvmCollection.HasTimeGraphs)
			{
				if (Records.InteractionMode == GroupSet.NetworkManager.childUserData)
				{
					Records.InteractionMode = GroupSet.NetworkManager.variableHeader;
				}
				else if (Records.InteractionMode == default(GroupSet.NetworkManager))
				{
					Records.IsLiveScrolling = true;
				}
			}
		}

		void OnSelectionChange()
		{
			// The focus time is pushed to the graph in the uriPosition and childUserData modes. In
			// the default and variableHeader modes it is pushed only when the tab is not both live
			// scrolling and running, since live updates already move the view.
			if (Records.InteractionMode == GroupSet.NetworkManager.uriPosition
				|| Records.InteractionMode == GroupSet.NetworkManager.childUserData
				|| ((Records.InteractionMode == default(GroupSet.NetworkManager) || Records.InteractionMode == GroupSet.NetworkManager.variableHeader)
					&& !(Records.IsLiveScrolling && IsRunning)))
			{
				TraceGraphViewModel.UnregisterDrive(Records.FocusRightTime);
			}
		}

		/// <summary>
		/// Handles a host name resolution event.
		/// </summary>
		/// <param name="e">Event data.</param>
		protected virtual void CloneFile(IHostNameResolutionArgs e)
		{
			// The trace graph is updated before subscribers run, so handlers of ConnectPlugin see
			// the new names.
			TraceGraphViewModel.InsertToolbar(e.HostID, e.AliasName, e.HostName);
			var hostNameResolved = ConnectPlugin;
			if (hostNameResolved != null)
				hostNameResolved(e);
			// Only a resolution for the target host changes TargetHost's names and raises
			// UnregisterDockingPane. When there is no collector, the comparison with null is
			// false.
			if (e.HostID == TargetHost?.HostID)
			{
				TargetHost.AliasName = e.AliasName;
				TargetHost.HostName = e.HostName;
				UnregisterDockingPane?.Invoke(TargetHost);
			}
		}

		/// <summary>
		/// Occurs when the target host is updated externally.
		/// </summary>
		public event Action<IHost> UnregisterDockingPane;

		/// <summary>
		/// Handles a Hop event.
		/// </summary>
		/// <param name="e">Event data.</param>
		protected virtual void PrintAddin(ITraceEventArgs e)
		{
			var hopOccurred = PrintCondition;
			if (hopOccurred != null)
				hopOccurred(e);
			// Hop data is always forwarded to the data sets; IsVisible only tells the collection
			// whether the tab is on screen.
			TgvmCollection.GenerateStub(e, IsVisible);
			if (Records.MostRecentTrace < e.TraceDate)
			{
				// Only a newer trace date moves MostRecentTrace forward. The UI update waits at
				// most 500 ms, and a timeout or cancellation is ignored, so hop processing is
				// never blocked by the UI thread.
				try { UIThreadRunner.Invoke(() => { Records.MostRecentTrace = e.TraceDate; }, TimeSpan.FromMilliseconds(500)); }
				catch (OperationCanceledException) { }
				catch (TimeoutException) { }
			}
			if (Records.InstantTraceGraphHostUpdates)
				TraceGraphViewModel.HideSymbol(e.HostID, e.TraceDate, e.RouteHosts);
		}

		/// <summary>
		/// Adds a host to the trace graph.
		/// </summary>
		/// <param name="host">Host to add.</param>
		/// <returns>Host ID.</returns>
		public int BatchBuildStub(IHost host)
		{
			return TraceGraphViewModel.Join(host);
		}

		/// <summary>
		/// Determines if specified host is the target.
		/// </summary>
		/// <param name="host">Host.</param>
		/// <returns>Value indicating whether the host is the target.</returns>
		public bool UnregisterPartition(IHost host)
		{
			return TargetHost?.HostID == host.HostID;
		}

		bool HostIDIsTarget(string hostID)
		{
			// This compares a host ID with the collector ID, not with the target host's ID.
			return hostID == CollectorID;
		}

		/// <summary>
		/// Finds data set with the target host.
		/// </summary>
		public void JoinTemplate()
		{
			TgvmCollection.FindNode(TargetHost, CollectorID);
		}

		/// <summary>
		/// Attaches a collector to this tab.
		/// </summary>
		/// <param name="collector">Collector to attach.</param>
		/// <param name="calledFromManually">Whether to subscribe to the collector's events.</param>
		public void DeployGroup(ICollector collector, bool calledFromManually = true)
		{
			// A null collector is ignored silently. Attaching a second collector throws;
			// QuoteTextFile must detach the current one first.
			if (collector == null)
				return;
			if (this.collector != null)
				throw new Exception("Currently attached to another collector.");
			
			this.collector = collector;
			configurationID = this.collector.GetConfigurationID();
			traceInterval = this.collector.GetTraceInterval();
			// Collectors that need the whole data aggregated force the captionInstance mode with a
			// 5-minute graph period and live scrolling.
			if (this.collector.RequiresEntireDataAggregation())
			{
				Records.InteractionMode = GroupSet.NetworkManager.captionInstance;
				Records.TimeGraphPeriod = TimeSpan.FromMinutes(5);
				Records.IsLiveScrolling = true;
			}

			IDateTimeRange dataRange;
			// A persistence mode chosen before attaching is applied once, then both pending and
			// cached copies are cleared. The call is not awaited, so its completion and any error
			// it raises are not observed here.
			if (persistenceMode.HasValue)
			{
				collector.SetPersistenceMode(persistenceMode.Value);
				CachedPersistentMode = persistenceMode = null;
			}
			// The oldest and most recent trace times are seeded from the collector's stored data
			// range, so exports and focus clamping start from real bounds.
			dataRange = collector.GetDataTemporals();
			Records.OldestTrace = dataRange.Start;
			Records.MostRecentTrace = dataRange.End;

			// When false, no collector events reach this tab. QuoteTextFile still unsubscribes,
			// which is harmless for handlers never added.
			if (calledFromManually)
			{
				this.collector.TraceHopEvent += PrintAddin;
				this.collector.HostHasAlertChanged += OnHostHasAlertChanged;
				this.collector.HostNameChanged += CloneFile;
				this.collector.StatusChanged += OnStatusChanged;
				this.collector.UINotice += OnUINotice;
				this.collector.PersistenceModeChanged += OnPersistenceModeChanged;
				this.collector.ConfigurationChanged += OnConfigurationChanged;
				this.collector.TraceIntervalChanged += OnTraceIntervalChanged;
				this.collector.TargetHostChanged += OnTargetHostChanged;
			}

			var persistenceModeChanged = ReduceConfig;
			// Listeners get the collector's actual persistence mode right after attach.
			persistenceModeChanged?.Invoke(this.collector.GetPersistenceMode());
			TraceGraphViewModel.CloneFile(this.collector);
			var collectorAttached = ShowSelection;
			collectorAttached?.Invoke();
		}

		private void OnTargetHostChanged(ITargetHostChangedArgs e)
		{
			var targetHostChanged = UnregisterDrive;
			targetHostChanged?.Invoke(e);
		}

		private void OnHostHasAlertChanged(IHostHasAlertChangedArgs e)
		{
			TraceGraphViewModel.IncreaseTextFile(e.HostID, e.HasAlert);
		}

		private void OnConfigurationChanged(IConfigurationChangedArgs e)
		{
			configurationID = e.ConfigurationID;
			var configurationChanged = FindNode;
			configurationChanged?.Invoke(e);
		}

		private void OnTraceIntervalChanged(ITraceIntervalChangedArgs e)
		{
			traceInterval = e.Interval;
			var traceIntervalChanged = HideVector;
			traceIntervalChanged?.Invoke(e);
		}

		private void OnPersistenceModeChanged(ISessionPersistenceModeChangedEventArgs e)
		{
			var persistenceModeChanged = ReduceConfig;
			persistenceModeChanged?.Invoke(e.NewMode);
		}

		private void OnUINotice(string obj)
		{
			var uiNotice = SearchView;
			uiNotice?.Invoke(obj);
		}

		private void OnStatusChanged(ICollectorStatusEventArgs e)
		{
			// Status events for other collector IDs are dropped.
			if (e.CollectorID != CollectorID)
				return;
			// Data sets refresh only on the Paused and Running transitions.
			if (e.NewStatus == CollectorStatus.Paused || e.NewStatus == CollectorStatus.Running)
				UpdateDataSets();

			var statusChanged = ProcessVector;
			statusChanged?.Invoke(e);
		}

		/// <summary>
		/// Starts a new collector for the specified host.
		/// </summary>
		public async Task<ICollector> UncheckDialog(string targetHost, string ownerID, TimeSpan traceDelay, long dataSize)
		{
			var id = await _controller.CreateNewTraceOnSentinel(targetHost, ownerID, traceDelay, dataSize, false);
			var collector = _controller.GetCollectorByID(id);
			// A null collector ID lookup leaves the tab unattached and returns null to the caller.
			if (collector != null)
				DeployGroup(collector, true);
			return collector;
		}

		/// <summary>
		/// Starts a new collector for the specified host.
		/// </summary>	
		public async Task RemoveCondition(string targetHostName, IPAddress targetHost, string ownerID, string targetHostAlias,
			TimeSpan traceDelay, bool flag)
		{
			var id = await _controller.CreateNewTraceAsync(targetHostName, targetHost, ownerID, targetHostAlias, traceDelay, null, flag);
			var collector = await _controller.GetCollectorByIDAsync(id);
			if (collector != null)
				DeployGroup(collector, true);
		}

		/// <summary>
		/// Writes the archive of the selected time range to a stream.
		/// </summary>
		public async Task AttachMemory(Stream stream, int lastHopNumber = -1, DateTime firstDateTime = default(DateTime),
			DateTime lastDateTime = default(DateTime))
		{
			// When both bounds are left at default, the current focus range is exported. The range
			// is then clamped to the stored data. For example, a focus of 10:00 to 12:00 with data
			// from 10:30 to 11:45 exports 10:30 to 11:45.
			if (firstDateTime == default(DateTime) && lastDateTime == default(DateTime))
			{
				firstDateTime = Records.FocusLeftTime;
				lastDateTime = Records.FocusRightTime;
			}
			if (lastDateTime > Records.MostRecentTrace)
			{
				lastDateTime = Records.MostRecentTrace;
			}
			if (firstDateTime < Records.OldestTrace)
			{
				firstDateTime = Records.OldestTrace;
			}
			var bytesArchivePP2 = await _controller.SavePP2(CollectorID, firstDateTime, lastDateTime, lastHopNumber,
				captionInstance.GetCurrent());
			stream.Write(bytesArchivePP2, 0, bytesArchivePP2.Length);
		}

		/// <summary>
		/// Writes the whole archive to a stream.
		/// </summary>
		public async Task ClearPath(Stream stream)
		{
			// Default dates and hop number -1 ask SavePP2 for the whole archive, with no clamping.
			var bytesArchivePP2 = await _controller.SavePP2(CollectorID, default(DateTime), default(DateTime), -1,
				captionInstance.GetCurrent());
			stream.Write(bytesArchivePP2, 0, bytesArchivePP2.Length);
		}
		
		/// <summary>
		/// Writes the trace to the a stream in a CSV format.
		/// </summary>
		public void DeployMenuItem(Stream stream, bool includeTimestamp, string dateFormat, long firstHopIndex, long lastHopIndex)
		{
			// Disposing the writer in the finally block also closes the caller's stream.
			var sw = new StreamWriter(stream, Encoding.UTF8);
			try
			{
				var contents = collector.GetCsvString(includeTimestamp, dateFormat, firstHopIndex, lastHopIndex);
				sw.Write(contents);
			}
			finally
			{
				sw.Dispose();
			}
		}
		
		/// <summary>
		/// Gets dataset from host.
		/// </summary>
		/// <param name="host">Host to get dataset for.</param>
		/// <returns>Dataset.</returns>
		public DatabaseSet ShowMemory(IHost host)
		{
			return TgvmCollection.FindNode(host, CollectorID);
		}

		/// <summary>
		/// Gets the average latency of the target host within the time graph range.
		/// </summary>
		/// <param name="timeGraphPeriod">Receives the time graph period.</param>
		/// <returns>Average latency.</returns>
		public float RegisterDialog(out TimeSpan timeGraphPeriod)
		{
			timeGraphPeriod = Records.TimeGraphPeriod;
			return collector.GetTargetHostAverageLatency(Records.TimeGraphLeftTime, Records.TimeGraphRightTime);
		}

		/// <summary>
		/// Gets statistics from specified hosts.
		/// </summary>
		/// <param name="idz">Hosts to include.</param>
		/// <param name="timeRangeBegin">Start of a time range to select.</param>
		/// <param name="timeRangeEnd">End of a time range to select.</param>
		/// <returns>trace statistics.</returns>
		public IRouteHostStats UpdateProcess(int[] idz, DateTime timeRangeBegin, DateTime timeRangeEnd)
		{
			// A null ID array means statistics for all hosts. The stat definitions are attached
			// afterward, and a null result is passed through.
			var routeHostStats = idz != null
				? collector.GetTraceStatsByHostIDs(idz, timeRangeBegin, timeRangeEnd, ColDefs.StatDefs.CleanComponent())
				: collector.GetTraceStats(timeRangeBegin, timeRangeEnd, ColDefs.StatDefs.CleanComponent());
			routeHostStats?.SetStatDefs(ColDefs.StatDefs);
			return routeHostStats;
		}

		/// <summary>
		/// Starts pinging.
		/// </summary>
		public void AttachConnection()
		{
			collector.Start();
		}

		/// <summary>
		/// Stops pinging.
		/// </summary>
		public void RemoveMemory()
		{
			// Pause is only called while running; other states and a missing collector are a
			// no-op.
			if (HasCollector && collector.GetStatus() == CollectorStatus.Running)
			{
				collector.Pause();
			}
		}

		private void UpdateDataSets()
		{
			TgvmCollection.PrintAddin();
		}

		/// <summary>
		/// Gets a host by ID.
		/// </summary>
		/// <param name="collectorHostID">Host ID.</param>
		/// <returns>Host object.</returns>
		public IHost GenerateContext(int collectorHostID)
		{
			if (!HasCollector)
				throw new Exception("Collector has not been initialized.");
			if (string.IsNullOrWhiteSpace(CollectorID))
				throw new Exception("Session ID has not been initialized.");

			return collector.GetHost(collectorHostID);
		}

		/// <summary>
		/// Resets collector.
		/// </summary>
		/// <param name="stopCollector">Whether to close the collector.</param>
		public void QuoteTextFile(bool stopCollector)
		{
			TraceGraphViewModel.ExtractTemplate();
			TgvmCollection.CleanComponent();
			if (HasCollector)
			{
				// The collector is looked up again by ID, so handlers are removed from the
				// registered instance. If the lookup fails, the field is still cleared and nothing
				// is unsubscribed or closed.
				var collector = _controller.GetCollectorByID(CollectorID);
				if (collector != null)
				{
					collector.TraceHopEvent -= PrintAddin;
					collector.HostHasAlertChanged -= OnHostHasAlertChanged;
					collector.HostNameChanged -= CloneFile;
					collector.StatusChanged -= OnStatusChanged;
					collector.UINotice -= OnUINotice;
					collector.PersistenceModeChanged -= OnPersistenceModeChanged;
					collector.ConfigurationChanged -= OnConfigurationChanged;
					collector.TraceIntervalChanged -= OnTraceIntervalChanged;
					collector.TargetHostChanged -= OnTargetHostChanged;
					if (stopCollector)
						collector.Close(false);
				}
			}
			// Cleared unconditionally, so DeployGroup can attach a new collector afterward.
			this.collector = null;
		}
		
		/// <summary>
		/// Disposes this object.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			// The view model is reset and released before the collection's failure handler is
			// removed and it is torn down.
			TraceGraphViewModel.ExtractTemplate();
			TraceGraphViewModel.QuoteActivator();
			TgvmCollection.RegisterPackage -= OnTgvmCollectionStatusFatalityOccurred;
			TgvmCollection.RegisterTextFile();
		}

		/// <summary>
		/// Gets data range.
		/// </summary>
		/// <returns>Range.</returns>
		public IDateTimeRange BatchBuildBuilder()
		{
			if (!HasCollector)
				throw new Exception("No collector instance is associated with this tab.");
			return collector.GetDataTemporals();
		}

		/// <summary>
		/// Gets time when this session was started first time.
		/// </summary>
		public DateTime FirstStartedAt
		{
			get { return collector?.FirstStartedAt ?? default(DateTime); }
		}

		/// <summary>
		/// Resumes an existing collector.
		/// </summary>
		/// <param name="collector">Collector to resume.</param>
		public void OpenSolution(ICollector collector)
		{
			if (collector == null)
				throw new Exception("Collector instance is null.");

			// A collector in its default status takes this tab's configuration and interval.
			// Otherwise the tab adopts the collector's settings.
			if (collector.GetStatus() == default(CollectorStatus))
			{
				collector.SetConfiguration(UpdateOutline());
				collector.SetTraceInterval(RegisterPackage());
			}
			else
			{
				AllocateSolution(collector.GetConfigurationID());
				ExtractTemplate(collector.GetTraceInterval());
			}
			Records.IsLiveScrolling = true;
			Records.InteractionMode = GroupSet.NetworkManager.captionInstance;
			DeployGroup(collector, true);

			// After attaching, the graph is moved to the current focus time and refreshed.
			TraceGraphViewModel.UnregisterDrive(Records.FocusRightTime);
			TraceGraphViewModel.RegisterPackage();
		}

		/// <summary>
		/// Re-resolves host name.
		/// </summary>
		/// <param name="hostID">Host ID.</param>
		public void ShowTemplate(int hostID)
		{
			collector.ReResolveDnsName(hostID);
		}

		/// <summary>
		/// Renames a host.
		/// </summary>
		/// <param name="host">Host.</param>
		/// <param name="newName">New host name.</param>
		public void CopySolution(IHost host, string newName)
		{
			collector.RenameHost(host.HostID, newName);
		}

		/// <summary>
		/// Removes data of all hosts other than the target.
		/// </summary>
		public void DeployDrive()
		{
			foreach (var host in TgvmCollection.DisposeToolbar())
			{
				// Hosts are compared by reference, so an equal host held as another instance would
				// also be removed.
				if (host != collector.TargetHost)
				{
					TgvmCollection.HideDatabase(host.HostID, collector.CollectorID);
				}
			}
		}

		/// <summary>
		/// Determines if the specified search query appropriately identifies this collector.
		/// </summary>
		/// <param name="query">Search query.</param>
		/// <param name="collector">Receives the matching collector.</param>
		/// <returns>Value indicating whether the query matches.</returns>
		public override bool NavigateCondition(string query, out ICollector collector)
		{
			collector = null;
			if (this.collector == null)
				return false;
			// The host name, then the IP text, then the alias are searched without regard to case.
			// The first match wins, so an alias match is only reached when neither of the others
			// matches.
			if (this.collector.TargetHost.HostName.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				collector = this.collector;
				return true;
			}
			if (this.collector.TargetHost.IPAddress.ToString().IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				collector = this.collector;
				return true;
			}
			if (this.collector.TargetHost.AliasName.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				collector = this.collector;
				return true;
			}
			return false;
		}

		private IHost GetTargetHostImpl()
		{
			return collector.TargetHost;
		}

		private bool IsTraceGraphInRange(IHost host)
		{
			return TgvmCollection.QuoteActivator(host);
		}

		private void OnSolutionCollectionException(Exception ex)
		{
			IncreaseTextFile(ex);
		}

		private void OnTgvmCollectionStatusFatalityOccurred(Exception ex)
		{
			IncreaseTextFile(ex);
		}

		/// <summary>
		/// Handles a change of the IsVisible property.
		/// </summary>
		public delegate void MemorySettings(bool isVisible);
	}
}
