/*
 * A client-side proxy for a remote collector. Each ICollector call is forwarded by member name
 * through DoRemoteFunction or DoRemoteFunctionAsync, and each event subscription goes through
 * SubscribeEvent with a StubIDLookup key. Some values are kept locally to save round trips: the
 * status, the first start time, the target host, hosts by ID, host event objects and per-host
 * alert flags. The host and alert caches stay current because the proxy subscribes, on first use,
 * to HostNameChanged and HostHasAlertChanged, whose handlers patch the cached entries. GetStatus
 * returns the local status once one is known, and Start, Pause, Close, ClearEditor and Dispose
 * overwrite it.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Persistence;
using Remoting;
using Seldevel.Controller;

namespace Seldevel.Controller {
	[ConstructClass(ConstructType.Proxy)]
	public class CollectorProxy : Remotable, ICollector {
		string sentinelID;
		long hubSentinelID;
		/// <summary>
		/// Null means the status is unknown, so the next GetStatus asks the worker. A proxy built
		/// by the implicit conversion starts out null, because that conversion copies no status.
		/// </summary>
		CollectorStatus? status;
		/// <summary>
		/// Holds DateTime.MinValue until a start time is recorded. ClearEditor uses that value to
		/// know whether it still has to fill this in.
		/// </summary>
		DateTime firstStartedAt;
		int targetHostID;
		string sessionID;
		string configID;
		string originalTarget;
		bool isTracingFullRoute;
		readonly TimeSpan traceInterval;

		/// <summary>
		/// Filled lazily by TargetHost and cleared by DisableSymbol. GetHost hands this instance
		/// out for a matching ID instead of making a remote call.
		/// </summary>
		IHost cachedTargetHost;

		// Set when we want to listen to HostNameChanged events.
		bool hostNameChangedSubscribed = false;

		bool hostHasAlertChangedSubscribed = false;
		/// <summary>
		/// Maps host ID to its last known alert flag. Entries are added by HostHasAlert and
		/// overwritten by OnHostHasAlertChanged, and none is ever removed.
		/// </summary>
		Dictionary<int, bool> cachedHostHasAlert = new Dictionary<int, bool>();

		/// <summary>
		/// Only non-null results are stored, so a host whose lookup returned null is asked for
		/// again on every call.
		/// </summary>
		Dictionary<int, IHostEvents> cachedHostEvents = new Dictionary<int, IHostEvents>();

		/// <summary>
		/// Gives one shared IHost object per host ID. OnHostNameChanged and RenameHost patch these
		/// objects in place, so every caller holding one sees name changes. GetHost reads and
		/// writes this dictionary under its lock.
		/// </summary>
		Dictionary<int, IHost> cachedHosts = new Dictionary<int, IHost>();

		/// <summary>
		/// Keys are the StatusChanged delegates added so far; the value is always this proxy.
		/// TryAdd means a delegate added twice leaves one entry here, while SubscribeEvent is still
		/// called each time.
		/// </summary>
		ConcurrentDictionary<CoreLib.MenuItemConverter, object> statusChangedHandlers = new ConcurrentDictionary<CoreLib.MenuItemConverter, object>();

		public CollectorProxy () {
		}

		/// <summary>
		/// Copies only identifying fields from the collector. TargetHostID becomes 0 when
		/// TargetHost is null, and ConfigurationID and status are left unset.
		/// </summary>
		public static implicit operator CollectorProxy (CoreLib.ViewInvoker collector) {
			CollectorProxy ret = new CollectorProxy {
				CollectorID = collector.CollectorID,
				TargetHostID = collector.TargetHost?.HostID ?? 0,
				SessionID = collector.SessionID,
				OriginalTarget = collector.OriginalTarget,
				FirstStartedAt = collector.FirstStartedAt,
				SentinelID = collector.SentinelID,
				HubSentinelID = collector.HubSentinelID,
				IsTracingFullRoute = collector.IsTracingFullRoute
			};
			return ret;
		}

		public static implicit operator CoreLib.ViewInvoker (CollectorProxy license) {
			return null;
		}

		/// <summary>
		/// Stored as the base class's ContractID, so setting CollectorID also changes that value.
		/// </summary>
		public string CollectorID {
			get {
				return this.ContractID;
			}
			set {
				this.ContractID = value;
			}
		}
		public string SentinelID {
			get {
				return this.sentinelID;
			}
			set {
				this.sentinelID = value;
			}
		}
		public long HubSentinelID {
			get {
				return this.hubSentinelID;
			}
			set {
				this.hubSentinelID = value;
			}
		}

		/// <summary>
		/// Records the new status. On a change to Running, FirstStartedAt is filled from the Start
		/// of the remote GetDataTemporals range, but only while it still holds DateTime.MinValue.
		/// Later restarts therefore keep the first start time.
		/// </summary>
		public void ClearEditor (CollectorStatus newStatus) {
			this.status = newStatus;
			if( newStatus == CollectorStatus.Running ) {
				DateTime minStart = DateTime.MinValue;
				if( this.FirstStartedAt==minStart ) {
					this.FirstStartedAt = this.GetDataTemporals ().Start;
				}
			}
		}

		public async Task<CollectorStatus> GetStatusAsync () {
			// Reads the remote Status field on every call. It neither reads nor updates the local
			// status that GetStatus uses.
			return (CollectorStatus)await this.GetFieldAsync (nameof (CoreLib.ViewInvoker.Status));
		}

		public override void Dispose () {
			// Marking the proxy Closed before the base dispose makes later GetStatus calls return
			// Closed without a remote call.
			this.status = CollectorStatus.Closed;
			base.Dispose ();
		}

		public DateTime FirstStartedAt {
			get {
				return this.firstStartedAt;
			}
			set {
				this.firstStartedAt = value;
			}
		}
		public int TargetHostID {
			get {
				return this.targetHostID;
			}
			set {
				this.targetHostID = value;
			}
		}
		public string SessionID {
			get {
				return this.sessionID;
			}
			set {
				this.sessionID = value;
			}
		}
		public string ConfigurationID {
			get {
				return this.configID;
			}
			set {
				this.configID = value;
			}
		}
		public string OriginalTarget {
			get {
				return this.originalTarget;
			}
			set {
				this.originalTarget = value;
			}
		}
		public bool IsTracingFullRoute {
			get {
				return this.isTracingFullRoute;
			}
			set {
				this.isTracingFullRoute = value;
			}
		}
		public TimeSpan TraceInterval {
			get {
				return this.traceInterval;
			}
		}

		/// <summary>
		/// The first read fetches the host from the worker, then passes it through GetHost. GetHost
		/// sees that the ID matches cachedTargetHost and stores that same instance in cachedHosts,
		/// so HostNameChanged updates reach it. Later reads return the stored object until
		/// DisableSymbol clears it.
		/// </summary>
		public Seldevel.Model.IHost TargetHost {
			get {
				if( this.cachedTargetHost == null ) {
					this.cachedTargetHost = this.GetTargetHost ();
					this.cachedTargetHost = this.GetHost (this.cachedTargetHost.HostID);
				}
				return this.cachedTargetHost;
			}
		}

		/// <summary>
		/// Every event below forwards add and remove to SubscribeEvent or UnsubscribeEvent with a
		/// StubIDLookup key. The key, not the event's name, picks the remote event: for example,
		/// FinalHopOnlyChanged uses ITargetHop_IsTracingFullRouteChanged.
		/// </summary>
		public event CoreLib.FileService TargetHostChanged {
			add {
				this.SubscribeEvent (value, StubIDLookup.ICollector_TargetHostChanged);
			}
			remove {
				this.UnsubscribeEvent (value, StubIDLookup.ICollector_TargetHostChanged);
			}
		}
		public event CoreLib.HostHasAlertChangedHandler HostHasAlertChanged {
			add {
				this.SubscribeEvent (value, StubIDLookup.IHostCollectorWatch_HostHasAlertChanged);
			}
			remove {
				this.UnsubscribeEvent (value, StubIDLookup.IHostCollectorWatch_HostHasAlertChanged);
			}
		}
		public event CoreLib.DriveLayout PersistenceModeChanged {
			add {
				this.SubscribeEvent (value, StubIDLookup.IPersistenceMonitor_PersistenceModeChanged);
			}
			remove {
				this.UnsubscribeEvent (value, StubIDLookup.IPersistenceMonitor_PersistenceModeChanged);
			}
		}
		public event CoreLib.DynamicDnsModeChangedHandler DynamicDnsModeChanged {
			add {
				this.SubscribeEvent (value, StubIDLookup.IDynamicDnsEvents_DynamicDnsModeChanged);
			}
			remove {
				this.UnsubscribeEvent (value, StubIDLookup.IDynamicDnsEvents_DynamicDnsModeChanged);
			}
		}

		public event CoreLib.HostNameResolvedHandler HostNameChanged {
			add {
				this.SubscribeEvent (value, StubIDLookup.IHostNameEvents_HostNameChanged);
			}
			remove {
				this.UnsubscribeEvent (value, StubIDLookup.IHostNameEvents_HostNameChanged);
			}
		}
		public event CoreLib.GroupScope TraceHopEvent {
			add {
				this.SubscribeEvent (value, StubIDLookup.ITracing_TraceHopEvent);
			}
			remove {
				this.UnsubscribeEvent (value, StubIDLookup.ITracing_TraceHopEvent);
			}
		}
		/// <summary>
		/// Unlike the other events, the handler is also recorded in statusChangedHandlers before it
		/// is subscribed, and removed from it before it is unsubscribed.
		/// </summary>
		public event CoreLib.MenuItemConverter StatusChanged {
			add {
				this.statusChangedHandlers.TryAdd (value, this);
				this.SubscribeEvent (value, StubIDLookup.IWorkerControl_StatusChanged);
			}
			remove {
				object ignored;
				this.statusChangedHandlers.TryRemove (value, out ignored);
				this.UnsubscribeEvent (value, StubIDLookup.IWorkerControl_StatusChanged);
			}
		}
		public event CoreLib.BitmapCollection CommentsChanged {
			add {
				this.SubscribeEvent (value, StubIDLookup.ICommentMonitor_CommentsChanged);
			}
			remove {
				this.UnsubscribeEvent (value, StubIDLookup.ICommentMonitor_CommentsChanged);
			}
		}
		public event CoreLib.MemoryStream ConfigurationChanged {
			add {
				this.SubscribeEvent (value, StubIDLookup.ICollectorConfiguration_ConfigurationChanged);
			}
			remove {
				this.UnsubscribeEvent (value, StubIDLookup.ICollectorConfiguration_ConfigurationChanged);
			}
		}
		public event CoreLib.MemoryTree TraceIntervalChanged {
			add {
				this.SubscribeEvent (value, StubIDLookup.ITargetHop_TraceIntervalChanged);
			}
			remove {
				this.UnsubscribeEvent (value, StubIDLookup.ITargetHop_TraceIntervalChanged);
			}
		}
		public event CoreLib.AssemblyDesigner FinalHopOnlyChanged {
			add {
				this.SubscribeEvent (value, StubIDLookup.ITargetHop_IsTracingFullRouteChanged);
			}
			remove {
				this.UnsubscribeEvent (value, StubIDLookup.ITargetHop_IsTracingFullRouteChanged);
			}
		}
		public event Action<string> UINotice {
			add {
				this.SubscribeEvent (value, StubIDLookup.IWorkerControl_UINotice);
			}
			remove {
				this.UnsubscribeEvent (value, StubIDLookup.IWorkerControl_UINotice);
			}
		}

		/// <summary>
		/// Patches only hosts already in cachedHosts. Names for hosts not yet fetched are ignored,
		/// because GetHost returns fresh values when it loads them.
		/// </summary>
		void OnHostNameChanged (IHostNameResolutionArgs args) {
			if( this.cachedHosts.TryGetValue (args.HostID, out IHost cachedHost) ) {
				cachedHost.AliasName = args.AliasName;
				cachedHost.HostName = args.HostName;
			}
		}

		public void ConnectPlugin (TimeSpan interval) {
			this.DoRemoteFunction (this.GetMemberName (StubIDLookup.ICollector_SetTraceInterval), interval);
		}

		public async Task<SessionPersistenceMode> GetPersistenceModeAsync () {
			SessionPersistenceMode persistenceMode = (SessionPersistenceMode)await this.GetFieldAsync (nameof (CoreLib.ViewInvoker.PersistenceMode));
			return persistenceMode;
		}
		public Task SetPersistenceMode (SessionPersistenceMode newMode) {
			return this.DoRemoteFunctionAsync (this.GetMemberName (StubIDLookup.IPersistenceMonitor_SetPersistenceMode), newMode);
		}

		public void SetDynamicDnsMode (Seldevel.Controller.DynamicDnsMode newMode) {
			this.DoRemoteFunction (this.GetMemberName (StubIDLookup.IDynamicDnsEvents_SetDynamicDnsMode), newMode);
		}

		/// <summary>
		/// The local status is set to Running before the remote call, so it stays Running even if
		/// the call throws. The status returned by the worker is not stored.
		/// </summary>
		public CollectorStatus Start () {
			this.status = CollectorStatus.Running;
			return this.DoRemoteFunction<CollectorStatus> (this.GetMemberName (StubIDLookup.IWorkerControl_Start));
		}

		public bool IsTracingToFullRoute () {
			return this.DoRemoteFunction<bool> (this.GetMemberName (StubIDLookup.ITargetHop_IsTracingToFullRoute));
		}

		/// <summary>
		/// As in Start, Paused is recorded locally before the call, and the worker's returned
		/// status is only passed back to the caller.
		/// </summary>
		public CollectorStatus Pause () {
			this.status = CollectorStatus.Paused;
			return this.DoRemoteFunction<CollectorStatus> (this.GetMemberName (StubIDLookup.IWorkerControl_Pause));
		}

		public CollectorStatus AdminAppropriation (bool disable) {
			return this.DoRemoteFunction<CollectorStatus> (this.GetMemberName (StubIDLookup.IAdminControl_AdminAppropriation), disable);
		}

		/// <summary>
		/// Forgets the cached target host (the worker's target changed), so the next read of
		/// TargetHost asks the worker again.
		/// </summary>
		public void DisableSymbol () {
			this.cachedTargetHost = null;
		}

		public IHost GetTargetHost () {
			return this.DoRemoteFunction<IHost> (this.GetMemberName (StubIDLookup.ITargetHop_GetTargetHost));
		}

		/// <summary>
		/// Used as an exception filter by Close. A DeviceException marks the proxy Closed and is
		/// swallowed; any other exception returns false and keeps propagating with the status
		/// unchanged.
		/// </summary>
		bool HandleRemoteException (Exception exception) {
			bool check = exception is DeviceException;
			if( check ) {
				this.status = CollectorStatus.Closed;
			}
			return check;
		}

		public IDateTimeRange GetDataTemporals () {
			return this.DoRemoteFunction<IDateTimeRange> (this.GetMemberName (StubIDLookup.ICollector_GetDataTemporals));
		}

		public void EnsureSampleRangeLoaded (DateTime startTime, DateTime endTime, int extraSamplesBefore, int maxSamplesToLoad) {
			this.DoRemoteFunction (this.GetMemberName (StubIDLookup.ICollector_EnsureSampleRangeLoaded), startTime, endTime, extraSamplesBefore, maxSamplesToLoad);
		}

		public float GetTargetHostAverageLatency (DateTime startTime, DateTime endTime) {
			return this.DoRemoteFunction<float> (this.GetMemberName (StubIDLookup.ICollector_GetTargetHostAverageLatency), startTime, endTime);
		}

		public string GetConfigurationName () {
			return this.DoRemoteFunction<string> (this.GetMemberName (StubIDLookup.ICollectorConfiguration_GetConfigurationName));
		}

		public void SetConfiguration (string configID) {
			this.DoRemoteFunction (this.GetMemberName (StubIDLookup.ICollectorConfiguration_SetConfiguration), configID);
		}

		/// <summary>
		/// The local flag is set before the remote call, so IsTracingFullRoute reflects the request
		/// even if the worker call throws.
		/// </summary>
		public void AdjustRoute (bool showFullRoute, CoreLib.TreeNodeDictionary comment = null) {
			this.IsTracingFullRoute = showFullRoute;
			this.DoRemoteFunction (this.GetMemberName (StubIDLookup.ITracing_AdjustRoute), showFullRoute, comment);
		}

		public Task<TimeSpan> GetTraceIntervalAsync () {
			return this.DoRemoteFunctionAsync<TimeSpan> (this.GetMemberName (StubIDLookup.ITracing_GetTraceInterval));
		}

		public void SetTraceInterval (TimeSpan interval) {
			this.DoRemoteFunction (this.GetMemberName (StubIDLookup.ITracing_SetTraceInterval), interval);
		}

		public string GetSentinelName () {
			return this.DoRemoteFunction<string> (this.GetMemberName (StubIDLookup.ICollector_GetSentinelName));
		}

		public Task<string> GetSentinelNameAsync () {
			return this.DoRemoteFunctionAsync<string> (this.GetMemberName (StubIDLookup.ICollector_GetSentinelName));
		}

		public int FindHostByIP (IPAddress ip) {
			return this.DoRemoteFunction<int> (this.GetMemberName (StubIDLookup.IHostNameService_FindHostByIP), ip);
		}

		public string GetOriginalTargetWithAlias () {
			string originalTarget = this.DoRemoteFunction<string> (this.GetMemberName (StubIDLookup.ICollector_GetOriginalTargetWithAlias));
			return originalTarget;
		}

		/// <summary>
		/// The first call subscribes OnHostNameChanged once, for the proxy's lifetime, so cached
		/// hosts keep receiving name updates.
		/// </summary>
		public IHost GetHost (int hostID) {
			if( !this.hostNameChangedSubscribed ) {
				this.hostNameChangedSubscribed = true;
				this.HostNameChanged += this.OnHostNameChanged;
			}

			IHost host;
			// The remote call is made outside the lock, so two threads may fetch the same ID at
			// once. The recheck below keeps the first stored instance, and the later fetch is
			// discarded.
			lock( this.cachedHosts ) {
				if( this.cachedHosts.TryGetValue (hostID, out host) ) {
					return host;
				}
			}
			if( this.cachedTargetHost != null && this.cachedTargetHost.HostID==hostID ) {
				// The target host is long-lived, and we can cache it locally.
				host = this.cachedTargetHost;
			}
			else {
				host = this.DoRemoteFunction<IHost> (this.GetMemberName (StubIDLookup.IHopCache_GetHost), hostID);
			}
			// A null result is not cached, so a missing host is looked up remotely again on each
			// call.
			if( host != null ) {
				lock( this.cachedHosts ) {
					if( this.cachedHosts.TryGetValue (hostID, out IHost otherHost) ) {
						host = otherHost;
					}
					else {
						this.cachedHosts.Add (hostID, host);
					}
				}
			}
			return host;
		}

		public int RegisterTextFile () {
			return this.DoRemoteFunction<int> (this.GetMemberName (StubIDLookup.IFileServer_RegisterTextFile));
		}
		public IList<IComment> GetComments () {
			return this.DoRemoteFunction<IList<IComment>> (this.GetMemberName (StubIDLookup.ICommentMonitor_GetComments));
		}

		public override void SetTransport (IClientTransport transport) {
			base.SetTransport (transport);
		}

		public IComment GetComment (DateTime date, double maxDiffMinutes) {
			return this.DoRemoteFunction<IComment> (this.GetMemberName (StubIDLookup.ICommentMonitor_GetComment), date, maxDiffMinutes);
		}
		public IComment UpdateComment (IComment comment, CommentAction action) {
			return this.DoRemoteFunction<IComment> (this.GetMemberName (StubIDLookup.ICollector_UpdateComment), comment, action);
		}

		public bool HasBeenPersisted () {
			return this.DoRemoteFunction<bool> (this.GetMemberName (StubIDLookup.IPersistenceMonitor_HasBeenPersisted));
		}

		/// <summary>
		/// Returns one entry per input ID, in the same order, including nulls for hosts the worker
		/// did not return. Duplicate IDs yield the same cached instance twice.
		/// </summary>
		public IHost[] GetHosts (int[] hostIDs) {
			List<IHost> ret = new List<IHost> ();
			foreach( int hostID in hostIDs ) {
				ret.Add (this.GetHost (hostID));
			}
			return ret.ToArray ();
		}

		public IHostEvents GetHostEvents (int hostID) {
			if( !this.cachedHostEvents.TryGetValue (hostID, out IHostEvents check) ) {
				check = this.DoRemoteFunction<IHostEvents> (this.GetMemberName (StubIDLookup.ICollector_GetHostEvents), hostID);
				if( check!=null ) {
					this.cachedHostEvents.Add (hostID, check);
				}
			}
			return check;
		}

		public void ReResolveDnsName (int hostID) {
			this.DoRemoteFunction (this.GetMemberName (StubIDLookup.IHostNameService_ReResolveDnsName), hostID);
		}

		/// <summary>
		/// The cached copy's alias is changed before the remote call, so local readers see the new
		/// name at once. A host not yet cached is only renamed remotely.
		/// </summary>
		public void RenameHost (int hostID, string name) {
			if( this.cachedHosts.TryGetValue (hostID, out IHost cachedHost) ) {
				cachedHost.AliasName = name;
			}
			this.DoRemoteFunction (this.GetMemberName (StubIDLookup.IHopCache_RenameHost), hostID, name);
		}

		public string GetCsvString (bool wideFormat, string dateFormat, long focusDateStart, long focusDateEnd) {
			return this.DoRemoteFunction<string> (this.GetMemberName (StubIDLookup.IExportService_GetCsvString), wideFormat, dateFormat, focusDateStart, focusDateEnd);
		}

		/// <summary>
		/// Leaves cachedHostHasAlert untouched. A cached flag for this host changes only when
		/// OnHostHasAlertChanged receives the event.
		/// </summary>
		public void SetHostHasAlert (int hostID, bool hasAlert) {
			this.DoRemoteFunction (this.GetMemberName (StubIDLookup.IHostCollectorWatch_SetHostHasAlert), hostID, hasAlert);
		}

		void OnHostHasAlertChanged (IHostHasAlertChangedArgs args) {
			this.cachedHostHasAlert[args.HostID] = args.HasAlert;
		}

		public void PersistEntities (string progressLoaderID) {
			this.DoRemoteFunction (this.GetMemberName (StubIDLookup.IPersistenceMonitor_PersistEntities), progressLoaderID);
		}

		public bool RequiresEntireDataAggregation () {
			return this.DoRemoteFunction<bool> (this.GetMemberName (StubIDLookup.ITargetHop_RequiresEntireRoute));
		}

		public void ProcessSampleSetAggregation (ProgressInfo progressInfo = null) {
			this.DoRemoteFunction (this.GetMemberName (StubIDLookup.ICollectorAggregation_ProcessSampleSetAggregation), progressInfo);
		}

		/// <summary>
		/// Because Dispose and Close set a value, a closed proxy answers Closed here without
		/// contacting the worker.
		/// </summary>
		public CollectorStatus GetStatus () {
			// The status kept from StatusChanged, Start, Pause and Close is used; the worker is asked
			// only while none is known.
			if( this.status==null ) {
				this.status = this.DoRemoteFunction<CollectorStatus> (this.GetMemberName (nameof (GetStatus)));
			}
			return this.status.Value;
		}

		/// <summary>
		/// On success the worker's returned status replaces the local one. If the call fails with a
		/// DeviceException, the filter has already set Closed and Closed is returned.
		/// </summary>
		public CollectorStatus Close (bool allCollectorsClosing) {
			try {
				CollectorStatus closed = this.DoRemoteFunction<CollectorStatus> (this.GetMemberName (nameof (Close)), allCollectorsClosing);
				this.status = closed;
				return closed;
			}
			catch( Exception e ) when( this.HandleRemoteException (e) ) {
				return CollectorStatus.Closed;
			}
		}

		/// <summary>
		/// Like GetHost, this subscribes HostHasAlertChanged only once per proxy, guarded by
		/// hostHasAlertChangedSubscribed.
		/// </summary>
		public bool HostHasAlert (int hostID) {
			// As with host names, the alert flags are followed through HostHasAlertChanged once the
			// first flag is asked for.
			if( !this.hostHasAlertChangedSubscribed ) {
				this.hostHasAlertChangedSubscribed = true;
				this.HostHasAlertChanged += this.OnHostHasAlertChanged;
			}
			// Each host is asked about once; after that, its answer is served from
			// cachedHostHasAlert. For example, asking for host 7 twice makes one remote call, and
			// a later alert event for host 7 replaces the stored flag.
			if( !this.cachedHostHasAlert.TryGetValue (hostID, out bool hasAlert) ) {
				hasAlert = this.DoRemoteFunction<bool> (this.GetMemberName (nameof (HostHasAlert)), hostID);
				this.cachedHostHasAlert[hostID] = hasAlert;
			}
			return hasAlert;
		}

		/// <summary>
		/// Unlike GetPersistenceModeAsync, which reads the PersistenceMode field, this calls the
		/// remote GetPersistenceMode member by name.
		/// </summary>
		public SessionPersistenceMode GetPersistenceMode () {
			return this.DoRemoteFunction<SessionPersistenceMode> (this.GetMemberName (nameof (GetPersistenceMode)));
		}

		public Task<string> GetConfigurationNameAsync () {
			return this.DoRemoteFunctionAsync<string> (this.GetMemberName (StubIDLookup.ICollectorConfiguration_GetConfigurationName));
		}

		public string GetConfigurationID () {
			return this.DoRemoteFunction<string> (this.GetMemberName (nameof (GetConfigurationID)));
		}

		public Task<string> GetConfigurationIDAsync () {
			return this.DoRemoteFunctionAsync<string> (this.GetMemberName (nameof (GetConfigurationID)));
		}

		public TimeSpan GetTraceInterval () {
			return this.DoRemoteFunction<TimeSpan> (this.GetMemberName (StubIDLookup.ITracing_GetTraceInterval));
		}

		public IRouteHostStats GetTraceStatsByHostIDs (int[] hostIDs, DateTime startDatime, DateTime endDatime, int[] StatDefIDs) {
			return this.DoRemoteFunction<IRouteHostStats> (this.GetMemberName (nameof (GetTraceStatsByHostIDs)), hostIDs, startDatime, endDatime, StatDefIDs);
		}

		public IRouteHostStats GetTraceStats (DateTime startDatime, DateTime endDatime, int[] StatDefIDs) {
			return this.DoRemoteFunction<IRouteHostStats> (this.GetMemberName (nameof (GetTraceStats)), startDatime, endDatime, StatDefIDs);
		}

		public IDataPointBuckets GetDataPointBuckets (int hostID, DateTime startTime, DateTime endTime, long ticksPerPoint, bool includeJitter) {
			return this.DoRemoteFunction<IDataPointBuckets> (this.GetMemberName (nameof (GetDataPointBuckets)), hostID, startTime, endTime, ticksPerPoint, includeJitter);
		}
	}
}
