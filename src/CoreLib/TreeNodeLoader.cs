using MetaUI;
using Remoting;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Common;

namespace CoreLib
{
    /// <summary>
    /// Remotable root object for the MagTracker Server
    /// </summary>
    public class TreeNodeLoader : Remotable, IPingServer, IDisposable
    {
        /// <summary>
        /// Shared across all instances. It starts at 0, so the first handle handed out is 1.
        /// </summary>
        private static int handleCounter = 0;
        private Dictionary<string, TaskCompletionSource<CollectorProxy>> hostProxies = new Dictionary<string, TaskCompletionSource<CollectorProxy>>();

        /// <summary>
        /// All calls and event subscriptions go through the transport passed to the base Remotable.
        /// </summary>
        public TreeNodeLoader(string name, IClientTransport transport) : base(name, transport)
        {

        }

        /// <summary>
        /// Gets the next unique handle.
        /// </summary>
        /// <returns>The next handle.</returns>
        private static int GetNextHandle()
        {
            // Interlocked keeps handles unique even when several threads ask for one at once.
            // After int.MaxValue the counter wraps to int.MinValue.
            return Interlocked.Increment(ref handleCounter);
        }

        /// <summary>
        /// Event that is triggered when Status of Aggregation Process changes on CurCore.
        /// </summary>
        public event AggregationProcessStateHandler AggregationProcessStateChanged
        {

            // Each event pairs add and remove with the same server-side event key, so that
            // unsubscribing removes exactly the handler registered under that key.
            add { SubscribeEvent(value, StubToken.NavigateCondition(84024)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84024)); }
        }

        /// <summary>
        /// Event that is triggered when updated Session Persistence is.. persisted
        /// </summary>
        public event SessionPersistenceUpdateHandler SessionPersistenceUpdated
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84085)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84085)); }
        }

        /// <summary>
        /// Event triggered when the squad list is updated on the host.
        /// Relays the squadGuid of the squad that is to be reloaded.
        /// </summary>
        public event RefreshHandler SquadListUpdated
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84136)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84136)); }
        }

        /// <summary>
        /// Event triggered when the a new squad was started externally.
        /// Relays the squadGuid and squadDescription.
        /// </summary>
        public event RunningSquadHandler SquadStartedRunning
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84169)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84169)); }
        }

        /// <summary>
        /// Event triggered when Status of Collection on specific Collector changes
        /// </summary>
        public event MenuItemConverter CollectionStatusEvent
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84208)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84208)); }
        }

        /// <summary>
        /// Event that is triggered when updated Sentinel Summary is.. persisted
        /// </summary>
        public event NotifyHandler ExtractTemplate
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84251)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84251)); }
        }

        /// <summary>
        /// Event that is triggered when various specific settings have changed on CurCore.
        /// </summary>
        public event IconTable SettingsChangedEvent

        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84286)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84286)); }
        }

        /// <summary>
        /// Event triggered when the summary list is updated.
        /// </summary>
        public event AspectFactory SummaryListUpdated
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84327)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84327)); }
        }

        /// <summary>
        /// Event that is triggered when a change occurs to the magneto client context.
        /// </summary>
        public event BookmarkContext MagnetoClientChanged
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84364)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84364)); }
        }
        
        /// <summary>
        /// Event that is triggered when a change occurs to the Magneto Connection context.
        /// </summary>
        public event DatabaseConverter MagnetoConnectionChanged
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84405)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84405)); }
        }

        /// <summary>
        /// Event that is triggered when a change occurs to the Sentinel Connection context.
        /// </summary>
        public event SentinelConnectionChangedHandler SentinelConnectionChanged
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84454)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84454)); }
        }

        /// <summary>
        /// Event that is triggered when the Magneto Sentinel Online status has a potential to change
        /// Significant Polling Data Update Events
        /// </summary>
        public event MagnetoSentinelOnlineStatusChangedHandler MagnetoSentinelOnlineStatusChanged
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84505)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84505)); }
        }
            
        /// <summary>
        /// Event that is triggered when Magneto cannot update update Sentinel Information because it is unable to reach it
        /// Significant Polling Data Update Events
        /// </summary>
        public event SentinelOfflineNotificationHandler SentinelOfflineNotification
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84574)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84574)); }
        }

        /// <summary>
        /// Event triggered when MagHub Protocol is configured.
        /// </summary>
        public event DirectoryDictionary MagHubProtocolConfigured
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84629)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84629)); }
        }

        /// <summary>
        /// Event that is triggered when a change occurs to the magneto client connection context.
        /// </summary>
        public event DockingPaneSettings MagnetoClientConnectionChanged
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84678)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84678)); }
        }

        /// <summary>
        /// Event that is triggered when a change occurs to the sentinel client connection context.
        /// </summary>
        public event SentinelClientConnectionChangedHandler SentinelClientConnectionChanged
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84739)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84739)); }
        }
        
        /// <summary>
        /// Event triggered when mag-sentinel delivers LND device data to mag-client
        /// Relays the requestGuid and SentinelLndDevice list
        /// </summary>
        public event AddinLayout SentinelLndDeviceDataReceived
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84802)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84802)); }
        }
        
        /// <summary>
        /// Event that is triggered when a message is received that needs to be displayed to the client
        /// </summary>
        public event AspectEventArgs MagHubMessageNeedsDisplayed
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84861)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84861)); }
        }
        
        /// <summary>
        /// Event triggered when CloudConnect is enabled.
        /// </summary>
        public event ActionService CloudConnectEnabled
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(84916)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84916)); }
        }

        /// <summary>
        /// Event that is triggered when CloudConnect Agent Enablement changes.
        /// </summary>
        public event AgentEnablementChangedHandler AgentEnablementChanged {
             add { SubscribeEvent(value, StubToken.NavigateCondition(84955)); }
             remove { UnsubscribeEvent(value, StubToken.NavigateCondition(84955)); }
        }

        /// <summary>
        /// Event triggered when an exception occurs while processing a CloudConnect Message
        /// </summary>
        public event ExceptionHandler CloudConnectExceptionEvent
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(85000)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(85000)); }
        }
        
        /// <summary>
        /// Event triggered when CloudConnect Agent host requests an update
        /// </summary>
        public event ActivityDictionary ClientAutoUpdateEvent
        {
            add { SubscribeEvent(value, StubToken.NavigateCondition(85053)); }
            remove { UnsubscribeEvent(value, StubToken.NavigateCondition(85053)); }
        }

        /// <summary>
        /// Returns the Custom Data Folder
        /// </summary>
        public string GetCustomDataFolder()
        {
            // Like every member below, this forwards the call to the server under the member name
            // resolved from its key, and returns whatever the server sends back.
            return DoRemoteFunction<string>( GetMemberName( StubToken.NavigateCondition(85096) ) );
        }
        
        /// <summary>
        /// Returns a collector by its ID, or null if it doesn't exist.
        /// When first requested from the client, it sets up event callbacks on the server.
        /// </summary>
        public ICollector GetCollectorByID(string collectorID)
        {
            // A null ID is answered with null before the cache is touched, because a Dictionary
            // cannot hold a null key.
            if (collectorID == null) return null;

            // Each collector ID maps to one TaskCompletionSource, so concurrent callers for the
            // same ID share a single remote lookup instead of each issuing their own.
            TaskCompletionSource<CollectorProxy> collectorTask;
            bool performGet = false;
            
            // The lock is held only while checking and inserting the cache entry, never during the
            // remote call, so other IDs are not blocked by a slow lookup.
            lock (hostProxies)
            {
                if (!hostProxies.TryGetValue(collectorID, out collectorTask))
                {
                    // Only the thread that inserted the entry performs the remote fetch; every
                    // other caller skips ahead and waits on the shared task.
                    performGet = true;
                    collectorTask = new TaskCompletionSource<CollectorProxy>();
                    hostProxies.Add(collectorID, collectorTask);
                }
            }

            if (performGet)
            {
                try
                {
                    CollectorProxy tmp = DoRemoteFunction<CollectorProxy>( GetMemberName( StubToken.NavigateCondition(85135) ), collectorID );

                    // A missing collector is not cached. The entry is removed before the waiting
                    // callers are released, so a later request for the same ID asks the server
                    // again instead of reusing the null.
                    if (tmp == null)
                    {
                        lock (hostProxies)
                        {
                            hostProxies.Remove(collectorID);
                        }
                        // Callers already waiting on this entry still hold the
                        // TaskCompletionSource, so it must be completed with null as well or they
                        // would block forever.
                        collectorTask.SetResult(null);
                        return null;
                    }

                    // The proxy's own handlers are registered before the task completes, so no
                    // caller receives a proxy that is not yet wired to the server's events.
                    tmp.SubscribeEventFirstCalled( StubToken.NavigateCondition(81832), new MenuItemConverter(args => tmp.ClearEditor(args.NewStatus)) );
                    tmp.SubscribeEventFirstCalled( StubToken.NavigateCondition(73866), new FileService(args => tmp.DisableSymbol()) );
                    
                    // The result is set only after the event setup has succeeded; if that setup
                    // throws, the catch below faults the task instead.
                    collectorTask.SetResult(tmp);
                }
                catch (Exception ex)
                {
                    // The task is faulted before rethrowing so threads waiting on the same entry
                    // get the exception instead of waiting forever. The faulted entry stays in the
                    // cache, so later calls for this ID get the same exception again.
                    collectorTask.SetException(ex);
                    throw;
                }
            }
            
            // This blocks the calling thread until the fetching thread finishes.
            // GetAwaiter().GetResult() rethrows the original exception rather than wrapping it in
            // an AggregateException.
            return collectorTask.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Returns a collector by its ID, or null if it doesn't exist.
        /// This method is asynchronous (performed in a task).
        /// This method is a convenience for calling Task.Run(() => GetCollectorByID("id"))
        /// </summary>
        public Task<ICollector> GetCollectorByIDAsync(string collectorID)
        {
            // The blocking lookup runs on a thread-pool thread, so awaiting this does not tie up
            // the caller's thread while the shared fetch completes.
            return Task.Run(() => GetCollectorByID(collectorID));
        }

        /// <summary>
        /// Finds the collector responsible for the given sessionID, or null if
        /// it doesn't exist.
        /// </summary>
        public string GetCollectorIDBySessionID(string sessionID)
        {
            return DoRemoteFunction<string>( GetMemberName( StubToken.NavigateCondition(85168) ), sessionID );
        }

        /// <summary>
        /// Callback to invoke when a collectorStatusChanged event occurs
        /// </summary>
        private void OnCollectorStatusChanged(ICollectorStatusEventArgs args)
        {
            if(args.NewStatus == CollectorStatus.Closed)
            {
                lock (hostProxies)
                {
                    bool removed = hostProxies.Remove(args.CollectorID);
                }
            }
        }

        /// <summary>
        /// Updates Magneto client configurations
        /// </summary>
        public void UseMagHubConfigUrl(string urlConfig, bool selfConfig)
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(85219) ), urlConfig, selfConfig );
        }
        
        /// <summary>
        /// Starts LND on Sentinel using specific parameters
        /// </summary>
        public Task<bool> StartLndOnSentinel( long sentinelID, string requestGuid, bool useArp, bool useSsdp, bool useSubnetping, bool useZeroconf )
        {
            // The sentinel ID, request GUID and the four discovery switches are passed on in this
            // order.
            return DoRemoteFunctionAsync<bool>( GetMemberName( StubToken.NavigateCondition(85256) ),  sentinelID,  requestGuid,  useArp,  useSsdp,  useSubnetping, useZeroconf );
        }
        
        /// <summary>
        /// Resets the LND connection on the Sentinel Asynchronously
        /// </summary>
        public Task<bool> StopLndOnSentinel( long sentinelID, string requestGuid )
        {
            return DoRemoteFunctionAsync<bool>( GetMemberName( StubToken.NavigateCondition(85293) ), sentinelID, requestGuid );
        }

        /// <summary>
        /// Returns Magneto's sentinel connection information
        /// </summary>
        public Task<ISentinelConnectionInfo> GetSentinelConnectionInfo()
        {
            return DoRemoteFunctionAsync<ISentinelConnectionInfo>( GetMemberName( StubToken.NavigateCondition(85328) ) );
        }

        /// <summary>
        /// Returns Magneto's Magneto connection information
        /// </summary>
        public Task<IMagnetoConnectionInfo> GetMagnetoConnectionInfo()
        {
            return DoRemoteFunctionAsync<IMagnetoConnectionInfo>( GetMemberName( StubToken.NavigateCondition(85379) ) );
        }

        /// <summary>
        /// Triggers an update of the built-in CloudConnect Agent based on the provided configuration
        /// </summary>
        public Task UpdateAgentFromConfig(CloudConnectAgentConfig config)
        {
            return DoRemoteFunctionAsync( GetMemberName( StubToken.NavigateCondition(85428) ), config );
        }

        /// <summary>
        /// Enables the Magneto component if a valid license is found
        /// </summary>
        public Task<string> EnableMagnetoFromLicense(string magnetoName)
        {
            return DoRemoteFunctionAsync<string>( GetMemberName( StubToken.NavigateCondition(85471) ), magnetoName );
        }

        /// <summary>
        /// Gets snapshot information for unloaded sessions
        /// </summary>
        public Task<ISessionSnapshot[]> GetUnloadedMagnetoSessions()
        {
            return DoRemoteFunctionAsync<ISessionSnapshot[]>( GetMemberName( StubToken.NavigateCondition(85520) ) );
        }

        /// <summary>
        /// Determines whether the CloudConnect Beta is enabled
        /// </summary>
        public CloudConnectBetaStatusChangedArgs IsCloudConnectBetaEnabled()
        {
            return DoRemoteFunction<CloudConnectBetaStatusChangedArgs>( GetMemberName( StubToken.NavigateCondition(85573) ) );
        }

        /// <summary>
        /// Tests the CloudConnect connection
        /// </summary>
        public Task<bool> TestCloudConnectConnection()
        {
            return DoRemoteFunctionAsync<bool>( GetMemberName( StubToken.NavigateCondition(85624) ) );
        }

        /// <summary>
        /// Asynchronously determines whether the Magneto component is enabled on this installation of Magneto
        /// </summary>
        public Task<bool> IsMagnetoEnabledAsync()
        {
            return DoRemoteFunctionAsync<bool>( GetMemberName( StubToken.NavigateCondition(85677) ) );
        }

        /// <summary>
        /// Determines whether the Magneto component is enabled on this installation of Magneto
        /// </summary>
        public bool IsMagnetoEnabled()
        {
            return DoRemoteFunction<bool>( GetMemberName( StubToken.NavigateCondition(85720) ) );
        }

        /// <summary>
        /// Asynchronously determines whether the Sentinel component is enabled on this installation of Magneto
        /// </summary>
        public Task<bool> IsSentinelEnabledAsync()
        {
            return DoRemoteFunctionAsync<bool>( GetMemberName( StubToken.NavigateCondition(85753) ) );
        }

        /// <summary>
        /// Determines whether the Sentinel component is enabled on this installation of Magneto
        /// </summary>
        public bool IsSentinelEnabled()
        {
            return DoRemoteFunction<bool>( GetMemberName( StubToken.NavigateCondition(85798) ) );
        }

        /// <summary>
        /// Makes a remote call to a sentinel to start a new trace and returns the collectorID.
        /// </summary>
        public Task<string> CreateNewTraceOnSentinel(string targetDescription, string configID, TimeSpan traceInterval,
            long sentinelID, bool waitForFirstTrace)
        {
            // Arguments are passed by position, so their order here must match the server's
            // parameter list.
            return DoRemoteFunctionAsync<string>( GetMemberName( StubToken.NavigateCondition(85833) ), targetDescription, configID, traceInterval, sentinelID, waitForFirstTrace );
        }

        /// <summary>
        /// Atomically creates a new Collector and starts a new trace in it.
        /// An optional predefined sessionID may be specified.
        /// If sessionID is null, a random new sessionID will be selected.
        /// The new session is not started if autoStart is false (used to restore a persisted
        /// session that should not be autostarted).
        /// Returns the new collectorID of the new collector that gets created.
        /// Note that if no DNS name is available, you can just specify the IP address.
        /// If either isn't available, it's safe to just specify empty or null for the field.
        /// </summary>
        public string CreateNewTrace(string targetDescription, IPAddress targetIP, string targetHostname,
            string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            // Arguments are sent by position, so their order must match the server method's
            // signature. A null or empty IP address or host name is passed on as it is.
            return DoRemoteFunction<string>( GetMemberName( StubToken.NavigateCondition(85882) ), targetDescription, targetIP, targetHostname, configID, traceInterval, newSessionID, autoStart );
        }

        /// <summary>
        /// Same as CreateNewTrace, but asynchronous.
        /// </summary>
        public Task<string> CreateNewTraceAsync(string targetDescription, IPAddress targetIP, string targetHostname,
            string configID, TimeSpan traceInterval, string newSessionID, bool autoStart)
        {
            // Uses its own server-side key, separate from the synchronous CreateNewTrace.
            return DoRemoteFunctionAsync<string>( GetMemberName( StubToken.NavigateCondition(85911) ), targetDescription, targetIP, targetHostname, configID, traceInterval, newSessionID, autoStart );
        }

        /// <summary>
        /// Loads the specified session from the last squad into a collector, and returns
        /// the collectorID if successful.
        /// </summary>
        public string LoadSession(string sessionID)
        {
            return DoRemoteFunction<string>( GetMemberName( StubToken.NavigateCondition(85950) ), sessionID );
        }

        /// <summary>
        /// Removes persistence for the given session, and removes it from closed collectors.
        /// </summary>
        public string DeleteSession(string sessionID)
        {
            return DoRemoteFunction<string>( GetMemberName( StubToken.NavigateCondition(85973) ), sessionID );
        }

        /// <summary>
        /// Asynchronously removes persistence for the given session, and removes it from closed collectors.
        /// </summary>
        public async Task<string> DeleteSessionAsync(string sessionID)
        {
            // This awaits the remote task, so any failure surfaces when the returned task is
            // awaited.
            return await DoRemoteFunctionAsync<string>( GetMemberName( StubToken.NavigateCondition(153362) ), sessionID );
        }

        public bool ContainsCollectorKey(string collectorID)
        {
            return DoRemoteFunction<bool>( GetMemberName( nameof(ContainsCollectorKey) ), collectorID );
        }

        /// <summary>
        /// Closes all collectors that were loaded as ad-hoc to clean up session persistence.
        /// </summary>
        public void CloseAdHocsSessions()
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(86000) ) );
        }

        /// <summary>
        /// Returns true after the persisted sessions have been fully loaded from disk.
        /// </summary>
        public bool IsPersistenceInitialized()
        {
            return DoRemoteFunction<bool>( GetMemberName( StubToken.NavigateCondition(86039) ) );
        }

        /// <summary>
        /// No state of its own is released here; the cached collector proxies are left as they are,
        /// and cleanup is left to the base class.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Gets the total number of persisted samples in a snapshot of aggregates for the given session ID.
        /// </summary>
        public long GetSampleCountForSession(string sessionID)
        {
            return DoRemoteFunction<long>( GetMemberName( StubToken.NavigateCondition(86088) ), sessionID );
        }

        /// <summary>
        /// Gets a summary of all the stored session snapshots.
        /// </summary>
        public ISessionSnapshot[] GetAllStoredSessions()
        {
            return DoRemoteFunction<ISessionSnapshot[]>( GetMemberName( StubToken.NavigateCondition(86137) ) );
        }

        /// <summary>
        /// Asynchronous version of GetAllStoredSessions
        /// </summary>
        public Task<ISessionSnapshot[]> GetAllStoredSessionsAsync()
        {
            return DoRemoteFunctionAsync<ISessionSnapshot[]>( GetMemberName( StubToken.NavigateCondition(86178) ) );
        }

        /// <summary>
        /// Returns summaries of all the persisted sessions that aren't loaded in memory as collectors.
        /// </summary>
        public ISessionSnapshot[] PrintAddin()
        {
            return DoRemoteFunction<ISessionSnapshot[]>( GetMemberName( StubToken.NavigateCondition(86229) ) );
        }

        /// <summary>
        /// Quick check: are there any stored sessions?
        /// </summary>
        public bool HasStoredSessions()
        {
            return DoRemoteFunction<bool>( GetMemberName( StubToken.NavigateCondition(86278) ) );
        }

        /// <summary>
        /// Returns true if there are one or more collectors loaded in memory.
        /// </summary>
        public bool HasAnyCollectors()
        {
            return DoRemoteFunction<bool>( GetMemberName( StubToken.NavigateCondition(86313) ) );
        }

        /// <summary>
        /// Debug only: Causes the server to throw a text exception, for use when
        /// testing exception reporting.
        /// </summary>
        public void ThrowTextException()
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(86346) ) );
        }

        /// <summary>
        /// Returns the number of loaded collectors
        /// </summary>
        public int CollectorCount()
        {
            return DoRemoteFunction<int>( GetMemberName( StubToken.NavigateCondition(86383) ) );
        }

        /// <summary>
        /// Returns the number of running collectors
        /// </summary>
        public int RunningCollectorCount()
        {
            return DoRemoteFunction<int>( GetMemberName( StubToken.NavigateCondition(86412) ) );
        }

        /// <summary>
        /// Returns the IDs of the running collectors
        /// </summary>
        public string[] GetRunningCollectorsIDs()
        {
            return DoRemoteFunction<string[]>( GetMemberName( StubToken.NavigateCondition(86455) ) );
        }

        /// <summary>
        /// Asynchronously obtains the configured link for the sentinel with the specified unique id
        /// </summary>
        public Task<string> GetSentinelConfigLink(string sentinelUniqueId)
        {
            return DoRemoteFunctionAsync<string>( GetMemberName( StubToken.NavigateCondition(86502) ), sentinelUniqueId );
        }

        /// <summary>
        /// Asynchronously obtains the configured auto sentinel link
        /// </summary>
        public Task<string> GetAutoSentinelConfigLink()
        {
            return DoRemoteFunctionAsync<string>( GetMemberName( StubToken.NavigateCondition(86545) ) );
        }

        /// <summary>
        /// Returns the currently configured MagHub Agent Config
        /// </summary>
        public CloudConnectAgentConfig GetAgentConfigSettings()
        {
            return DoRemoteFunction<CloudConnectAgentConfig>( GetMemberName( StubToken.NavigateCondition(86596) ) );
        }

        /// <summary>
        /// Asynchronously obtains the subscribe link for using the Sentinel Account Management site.
        /// </summary>
        public Task<string> GetManageCloudConnectLink()
        {
            return DoRemoteFunctionAsync<string>( GetMemberName( StubToken.NavigateCondition(86641) ) );
        }

        /// <summary>
        /// Enables CloudConnect's beta feature
        /// </summary>
        public Task EnableCloudConnectBeta(string betaUrl)
        {
            return DoRemoteFunctionAsync( GetMemberName( StubToken.NavigateCondition(86692) ), betaUrl );
        }

        /// <summary>
        /// Clears all stored UAC server connection settings on the Mag-Client. 
        /// Warning: Do not allow users to use this if they are using sentinel!
        /// </summary>
        /// <returns>The clear magneto client settings.</returns>
        public string ClearMaghubClientSettings()
        {
            return DoRemoteFunction<string>( GetMemberName( StubToken.NavigateCondition(86737) ) );
        }

        /// <summary>
        /// Sends the sentinel auto config link to the sentinel account holder
        /// </summary>
        public Task<string> SendSentinelAutoConfigLink(string destinationEmail)
        {
            return DoRemoteFunctionAsync<string>( GetMemberName( StubToken.NavigateCondition(86788) ), destinationEmail );
        }

        /// <summary>
        /// Creates a new progress info
        /// </summary>
        public IProgressInfo CreateProgressInfo()
        {
            // The returned proxy is given this object's transport so that its own later calls
            // reach the same server connection.
            ProgressInfoProxy progress = DoRemoteFunction<ProgressInfoProxy>( GetMemberName( StubToken.NavigateCondition(86841) ) );
            progress.SetTransport(Transport);
            return progress;
        }

        /// <summary>
        /// Loads a packet provider sample from the specified path
        /// </summary>
        public string LoadPPSample(string filePath, string loaderID)
        {
            return DoRemoteFunction<string>( GetMemberName( StubToken.NavigateCondition(86878) ), filePath, loaderID );
        }

        /// <summary>
        /// Loads a packet provider sample from the specified bytes.
        /// </summary>
        public string LoadPP2(byte[] fileBytes, string loaderID, int numOfSamples, bool importToDB, string newSessionID,
            string targetDescription, bool bWorkspace = false)
        {
            // The whole file content travels in one call as a byte array, so its size is limited
            // by what the transport can carry in a single message.
            return DoRemoteFunction<string>( GetMemberName( StubToken.NavigateCondition(86903) ), fileBytes, loaderID, numOfSamples, importToDB, newSessionID, targetDescription, bWorkspace );
        }

        /// <summary>
        /// Asynchronously requests pp2 data using the specified license.
        /// </summary>
        public Task<byte[]> RegisterTextFile(string name, int sampleCount, ILicense license)
        {
            return DoRemoteFunctionAsync<byte[]>( GetMemberName( StubToken.NavigateCondition(86918) ), name, sampleCount, license );
        }

        /// <summary>
        /// Asynchronously converts the specified aggregates db data to pp2 format limiting the total number of samples
        /// to the specified number for the specified collectorID
        /// Specify DateTime.MaxValue for endTime to mean "until present"
        /// </summary>
        public Task<byte[]> SavePP2(string collectorID, DateTime startTime, DateTime endTime, int maxSampleCount, ILicense license)
        {
	        // Passing DateTime.MaxValue as endTime asks for data up to the present, and
	        // maxSampleCount caps the number of samples returned.
	        return DoRemoteFunctionAsync<byte[]>( GetMemberName( StubToken.NavigateCondition(86918) ), collectorID, startTime, endTime, maxSampleCount, license );
        }

        /// <summary>
        /// Not supported; always throws an InvalidOperationException.
        /// </summary>
        public void SaveCsv(string collectorID, Stream csvDataStream, bool wideFormat = false, string dateFormat = "u", ContextHelper focusRange = null)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Called by the client to inform the server it no longer needs the ability to query
        /// data from the specified collector, and to clean up any resources that might be associated.
        /// </summary>
        public void CleanComponent(int handle)
        {
            // The handle is given back to the server so that it can free whatever it holds for
            // that handle.
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(86933) ), handle );
        }

        /// <summary>
        /// A convenience property that provides the MetaStuff with all its configuration options.
        /// </summary>
        public IMetaStuff GetSettingMetaUI( string metaUIType )
        {
            return DoRemoteFunction<IMetaStuff>( GetMemberName( StubToken.NavigateCondition(86958) ), metaUIType );
        }

        /// <summary>
        /// Saves the meta settings to the tree via the server, including updates to ddm as necessary
        /// </summary>
        public void SaveMetaSettings(MetaSettings settings)
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(86991) ), settings );
        }

        /// <summary>
        /// Returns an array of all the configurations available on this server.
        /// </summary>
        public IBaseConfiguration[] GetConfigurations()
        {
            return DoRemoteFunction<IBaseConfiguration[]>( GetMemberName( StubToken.NavigateCondition(87024) ) );
        }

        /// <summary>
        /// Asynchronously gets the list of sentinels connected to magneto
        /// </summary>
        public Task<IEnumerable<ClientSentinelInfo>> GetSentinels()
        {
            return DoRemoteFunctionAsync<IEnumerable<ClientSentinelInfo>>( GetMemberName( StubToken.NavigateCondition(87059) ) );
        }

        /// <summary>
        /// Returns the number of sentinel entries persisted in the Sentinel DDM
        /// </summary>
        /// <returns>The sentinel count.</returns>
        public Task<int> GetSentinelCount()
        {
            return DoRemoteFunctionAsync<int>( GetMemberName( StubToken.NavigateCondition(87084) ) );
        }

        /// <summary>
        /// Creates a new Sentinel with the provided name (asynchronously)
        /// </summary>
        public Task<ClientSentinelInfo> CreateSentinel(string sentinelName)
        {
            return DoRemoteFunctionAsync<ClientSentinelInfo>( GetMemberName( StubToken.NavigateCondition(87117) ), sentinelName );
        }

        /// <summary>
        /// Asynchronously deletes the sentinel with the provided ID
        /// </summary>
        public async Task DeleteSentinel(string sentinelUniqueID)
        {
            await DoRemoteFunctionAsync( GetMemberName( StubToken.NavigateCondition(153399) ), sentinelUniqueID );
        }

        /// <summary>
        /// Retrieves (and sets) information about the sentinel associated with the provide hub ID
        /// </summary>
        public async Task<SentinelInfoWithSessionCounts> GetSentinelInfo(long hubSentinelID)
        {
            return await DoRemoteFunctionAsync<SentinelInfoWithSessionCounts>( GetMemberName( StubToken.NavigateCondition(153428) ), hubSentinelID );
        }

        /// <summary>
        /// Sends a magic config link for the provided sentinelUniqueID to the destinationEmail
        /// </summary>
        public async Task<string> SendSentinelMagicLink(string sentinelUniqueID, string destinationEmail)
        {
            return await DoRemoteFunctionAsync<string>( GetMemberName( StubToken.NavigateCondition(153459) ), sentinelUniqueID, destinationEmail );
        }

        /// <summary>
        /// Tests the provided ddm configuration
        /// </summary>
        public Task<string> TestMagnetoConfiguration( string configUrl )
        {
            return DoRemoteFunctionAsync<string>( GetMemberName( StubToken.NavigateCondition(87146) ), configUrl );
        }

        /// <summary>
        /// Tests the connection sentinel makes to its configured ddm
        /// </summary>
        /// <returns>Any errors encountered or a success indication</returns>
        public Task<string> TestSentinelConfiguration()
        {
            return DoRemoteFunctionAsync<string>( GetMemberName( StubToken.NavigateCondition(87195) ) );
        }

        /// <summary>
        /// Obtains the all targets summary.
        /// </summary>
        public ISummary GetAllTargetsSummary()
        {
            return DoRemoteFunction<ISummary>( GetMemberName( StubToken.NavigateCondition(87246) ) );
        }

        /// <summary>
        /// Creates a new Summary with the specified name
        /// </summary>
        public ISummary CreateNewSummary(string name)
        {
            return DoRemoteFunction<ISummary>( GetMemberName( StubToken.NavigateCondition(87287) ), name );
        }

        /// <summary>
        /// Creates a new Summary with an arbitrary name
        /// </summary>
        public ISummary CreateNewSummaryAutoNamed()
        {
            return DoRemoteFunction<ISummary>( GetMemberName( StubToken.NavigateCondition(87320) ) );
        }

        /// <summary>
        /// Returns the details of all the sentinel summaries currently on Magneto
        /// </summary>
        public List<ISummaryDetails> GetAllSummaryDetails()
        {
            return DoRemoteFunction<List<ISummaryDetails>>( GetMemberName( StubToken.NavigateCondition(87371) ) );
        }

        /// <summary>
        /// Deletes all the sumaries on Magneto
        /// </summary>
        public void DeleteAllSummaries()
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(87412) ) );
        }

        /// <summary>
        /// A convenience method for getting the meta stuff for summarization of the specified packet type.
        /// </summary>
        public IMetaStuff GetPacketTypeMeta(string genName)
        {
            return DoRemoteFunction<IMetaStuff>( GetMemberName( StubToken.NavigateCondition(87449) ), genName );
        }

        /// <summary>
        /// Asynchronously gets the list of hub stat definitions for this version of magneto
        /// </summary>
        public Task<IHostStatDef[]> GetAllHostStatDefs()
        {
            return DoRemoteFunctionAsync<IHostStatDef[]>( GetMemberName( StubToken.NavigateCondition(87521) ) );
        }

        /// <summary>
        /// A convenience method for getting the settings to create a new server.
        /// </summary>
        public MetaSettings GetNewServerConfig()
        {
            return DoRemoteFunction<MetaSettings>( GetMemberName( StubToken.NavigateCondition(87484) ) );
        }

        /// <summary>
        /// Gets an array of all the stored squads (does not include the currently running squad).
        /// </summary>
        public ISquad[] GetAllStoredSquads()
        {
            return DoRemoteFunction<ISquad[]>( GetMemberName( StubToken.NavigateCondition(87558) ) );
        }

        /// <summary>
        /// Gets an array of all the stored squads (does not include the currently running squad) asynchronously.
        /// </summary>
        public Task<ISquad[]> GetAllStoredSquadsAsync()
        {
            return DoRemoteFunctionAsync<ISquad[]>( GetMemberName( StubToken.NavigateCondition(87595) ) );
        }

        /// <summary>
        /// Gets the running squad and all its details.
        /// Useful for initializing the UI after it reloads on a host CurCore restart.
        /// </summary>
        public ISquad GetRunningSquad()
        {
            return DoRemoteFunction<ISquad>( GetMemberName( StubToken.NavigateCondition(87642) ) );
        }

        /// <summary>
        /// Asynchronously gets the running squad and all its details.
        /// </summary>
        public Task<ISquad> GetRunningSquadAsync()
        {
            return DoRemoteFunctionAsync<ISquad>( GetMemberName( StubToken.NavigateCondition(87673) ) );
        }

        /// <summary>
        /// Starts a new squad with the specified description.
        /// </summary>
        public Task<ISquad> StartNewSquad(string description)
        {
            return DoRemoteFunctionAsync<ISquad>( GetMemberName( StubToken.NavigateCondition(87714) ), description );
        }

        /// <summary>
        /// Renames the running squad to the specified description.
        /// </summary>
        public void RenameSquad(string description)
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(87741) ), description );
        }

        /// <summary>
        /// Closes the current running squad and opens an already stored squad for viewing.
        /// </summary>
        public Task<OpenSquadResult> OpenSquad(string squadGuid)
        {
            return DoRemoteFunctionAsync<OpenSquadResult>( GetMemberName( StubToken.NavigateCondition(87764) ), squadGuid );
        }

        /// <summary>
        /// Deletes one of the stored squads.
        /// </summary>
        public void DeleteSquad(string squadGuid)
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(87783) ), squadGuid );
        }

        /// <summary>
        /// Renames one of the (already persisted) squads to the specified description.
        /// Can be used to rename the running squad too. (The same as RenameSquad.)
        /// </summary>
        public void RenameOtherSquad(string squadGuid, string description)
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(87806) ), squadGuid, description );
        }

        /// <summary>
        /// Deletes a persisted summary
        /// </summary>
        public void DeleteSummary(string summaryUniqueID)
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(87839) ), summaryUniqueID );
        }

        /// <summary>
        /// Finds the specified summary associated with the provided unique ID
        /// Returns null if no summary is found
        /// </summary>
        public ISummary FindSummaryByUniqueID(string summaryUniqueID)
        {
            return DoRemoteFunction<ISummary>( GetMemberName( StubToken.NavigateCondition(87866) ), summaryUniqueID );
        }

        /// <summary>
        /// Calls OkToCleanUp on all ad hoc collectors and increments the loadCycle count on each of them.
        /// Then, calls ReallyClose on the collectors that have loaded more than the specified threshold.
        /// </summary>
        public void IncrementAdHocLoadCycles(int deleteThreshold, bool blocking = true)
        {
            // With blocking set to false, the server may return before the ad-hoc collectors have
            // been closed.
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(87909) ), deleteThreshold, blocking );
        }

        /// <summary>
        /// Gets a snapshot of the collector session data for the currently loaded collectors.
        /// </summary>
        public ICollectorSessionData[] GetCollectorSessionData()
        {
            return DoRemoteFunction<ICollectorSessionData[]>( GetMemberName( StubToken.NavigateCondition(87958) ) );
        }

        /// <summary>
        /// Closes the collector with the specified ID.
        /// </summary>
        public void CloseCollector(string collectorID)
        {
            ICollector collector;
            // The cache is read only under its lock. Only entries that ran to completion are
            // considered, because reading Result on a pending task would block while the lock is
            // held, and on a faulted task it would throw.
            lock (hostProxies)
            {
                // A completed entry can hold null (a lookup that found nothing), and the lookup
                // below reads CollectorID on each result without a null check.
                collector =
                    hostProxies.Values
                        .Where(tcs => tcs.Task.Status == TaskStatus.RanToCompletion)
                        .FirstOrDefault(tcs => tcs.Task.Result.CollectorID == collectorID)
                        ?.Task.Result;
            }

            // With no cached proxy, the status falls back to Closed, so the local Close is skipped
            // and only the server call below runs.
            CollectorStatus status = collector?.GetStatus() ?? CollectorStatus.Closed;
            
            // Close is called only for collectors that are neither Closed nor Uninitialized, so
            // an already closed or never started collector is not closed a second time.
            if (collector != null && status != CollectorStatus.Closed && status != CollectorStatus.Uninitialized)
            {
                collector.Close(false);
            }

            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(88005) ), collectorID );
        }

        /// <summary>
        /// Shuts down the currently running squad (and the session within it).
        /// Closes the collectors and releases the database connection for collection.
        /// </summary>
        public void CloseDownSquad()
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(88034) ) );
        }

        /// <summary>
        /// Closes down all the collectors, waiting for all of them to acknowledge shut down where necessary.
        /// </summary>
        public void CloseCollectors()
        {
            ICollector[] collectors;
            // The completed proxies are copied to an array under the lock, and the remote Close
            // calls run after the lock is released, so slow shutdowns do not block other cache
            // users.
            lock (hostProxies)
            {
                collectors = hostProxies.Values
                    .Where(tcs => tcs.Task.Status == TaskStatus.RanToCompletion)
                    .Select(tcs => tcs.Task.Result)
                    .ToArray();
            }
            
            foreach (ICollector col in collectors)
            {
                // A null proxy (a lookup that found nothing) is treated as already Closed and
                // skipped.
                CollectorStatus status = col?.GetStatus() ?? CollectorStatus.Closed;

                if (status != CollectorStatus.Closed && status != CollectorStatus.Uninitialized)
                {
                    // Close(true) is used here, unlike the single-collector path. Per the summary,
                    // this waits for each collector to acknowledge its shutdown, so the loop can
                    // take as long as the slowest collector.
                    CollectorStatus ret = col.Close(true);
                }
            }

            // The server-side close runs after all the local proxies have been closed.
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(88063) ) );
        }

        /// <summary>
        /// Gets the persistence key, start time, stop time and status of the running aggregation process.
        /// </summary>
        public IProgressInfo GetAggregationProcessInfo()
        {
            return DoRemoteFunction<IProgressInfo>( GetMemberName( StubToken.NavigateCondition(88094) ) );
        }

        /// <summary>
        /// Pauses all the currently running collectors.
        /// </summary>
        public void PauseAllRunningCollectors()
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(88145) ) );
        }

        /// <summary>
        /// Gets the MetaConfiguration for the configuration with the specified configuration ID.
        /// Returns null if the configuration is not found.
        /// </summary>
        public IBaseConfiguration GetConfiguration(string configID)
        {
            return DoRemoteFunction<IBaseConfiguration>( GetMemberName( StubToken.NavigateCondition(88196) ), configID );
        }

        /// <summary>
        /// Returns the default configuration ID for new trace targents.
        /// </summary>
        public string GetDefaultConfigID()
        {
            return DoRemoteFunction<string>( GetMemberName( StubToken.NavigateCondition(88229) ) );
        }

        /// <summary>
        /// Gets the default trace interval
        /// </summary>
        public TimeSpan GetDefaultTraceInterval()
        {
            return DoRemoteFunction<TimeSpan>( GetMemberName( StubToken.NavigateCondition(88266) ) );
        }

        /// <summary>
        /// Adds a host to a persisted summary
        /// </summary>
        public void AddHostToSummary(string summaryUniqueID, string collectorID, int hostID)
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(88313) ), summaryUniqueID, collectorID, hostID );
        }

        /// <summary>
        /// A convenience method for getting the server version
        /// </summary>
        public string GetServerVersion()
        {
            return DoRemoteFunction<string>( GetMemberName( StubToken.NavigateCondition(88346) ) );
        }

        /// <summary>
        /// Gets the results of the database integrity check.
        /// </summary>
        public string[] GetDatabaseIntegrity()
        {
            return DoRemoteFunction<string[]>( GetMemberName( StubToken.NavigateCondition(88379) ) );
        }

        /// <summary>
        /// Compile a support message on the server for uploading to the server administrator,
        /// since the server admin may have the most access to the server
        /// </summary>
        public ExceptionBundle CreateSupportTicketExceptionBundle()
        {
            return DoRemoteFunction<ExceptionBundle>( GetMemberName( StubToken.NavigateCondition(88420) ) );
        }

        /// <summary>
        /// Closes a dialog on the client
        /// </summary>
        public bool CloseDialog(string dialogID)
        {
            return DoRemoteFunction<bool>( GetMemberName( StubToken.NavigateCondition(88489) ), dialogID );
        }

        /// <summary>
        /// Performs maintenance migration of packet data to the new schema.
        /// </summary>
        public void StartFlexMigration(bool bEnabled)
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(88522) ), bEnabled );
        }

        /// <summary>
        /// Provides a file of the current master configuration database
        /// for safe copying to our Shadow Config filename.
        /// </summary>
        public byte[] GetMasterDataFileCopy()
        {
            return DoRemoteFunction<byte[]>( GetMemberName( StubToken.NavigateCondition(88559) ) );
        }

        /// <summary>
        /// Returns the size (in bytes) of the V3 session database, if it exists on disk
        /// </summary>
        public long? GetLegacySessionFileSize()
        {
            // The result is nullable; null stands for no session database on disk.
            return DoRemoteFunction<long?>( GetMemberName( StubToken.NavigateCondition(88602) ) );
        }

        /// <summary>
        /// Sends a message to sentinel for a support ticket
        /// Returns true on totally issuccess, false on partial issuccess, and throws an exception on error
        /// </summary>
        public async Task<bool> SendSentinelSupportTicketMessage(long sentinelID)
        {
            return await DoRemoteFunctionAsync<bool>( GetMemberName( StubToken.NavigateCondition(153502) ), sentinelID );
        }

        /// <summary>
        /// Begins CloudConnect Agent Auto Update testing
        /// </summary>
        public void TestAutoUpdate()
        {
            DoRemoteFunction( GetMemberName( StubToken.NavigateCondition(88651) ) );
        }

        /// <summary>
        /// Gets all MagHub Session Information
        /// except associated lnd opject, which isn't serializable
        /// </summary>
        public ICloudConnectSessionInfo[] GetCloudConnectSessionInfos()
        {
            return DoRemoteFunction<ICloudConnectSessionInfo[]>( GetMemberName( StubToken.NavigateCondition(88680) ) );
        }
    }
}
