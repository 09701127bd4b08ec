/*
 * Loads sample data into new collectors, finds and closes collectors, reports stored sessions with
 * their live state, reapplies saved server settings, and passes Magneto and Sentinel queries to
 * the cloud clients. Collectors live in two dictionaries, Collectors and _outputProxyNodes, and ID
 * lookups check Collectors first. Both loaders share progress trackers from
 * _notificationProgressInfos, keyed by loaderID, and release them in a finally block through
 * HideSymbol. Methods that need stored sessions throw "Internal Server Error" while
 * IsPersistenceInitialized is false. The Sentinel methods return an empty array, 0, false or null
 * when the Sentinel client setting is off.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ImportExport;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.Logging;
using Logger = Seldevel.Logging.Logger;
using System.CodeDom;
using System.Net.Http;
using MagHubClient;
using Seldevel.Licensing;
using HttpResponseMessage = System.Net.Http.HttpResponseMessage;

namespace CoreLib
{
    public partial class NetworkEventArgs : Remoting.RemotableService, Seldevel.Controller.IPingServer, IDisposable
    {
        public string LoadPPSample(string filePath, string loaderID)
        {
            // The license check sits before the try, so a free-mode refusal throws before any
            // tracker is looked up, created or released.
            if (GetCurrentLicense().IsFreeMode())
            {
                throw new CrcValidationFailedException(false);
            }

            Seldevel.Model.ProgressInfo localProgress = null;

            // A caller-supplied loaderID lets progress go to a tracker the caller already
            // registered in _notificationProgressInfos. Unknown or null IDs fall back to a private tracker.
            if (loaderID != null)
            {
                _notificationProgressInfos.TryGetValue(loaderID, out localProgress);
            }

            if (localProgress == null)
            {
                localProgress = new Seldevel.Model.ProgressInfo(Transport);
            }

            try
            {
                // Update progress before import.
                localProgress.UpdateProgress(0, "Loading data from file ...");

                DateTimeRange timeInterval;
                // The out values feed the later steps: failureReason is passed to UpdateOutline,
                // targetName may be empty and is filled in below, and timeInterval bounds the
                // HideSymbol call.
                AssemblyTree device = snippet.FindNode(filePath, out string failureReason, out string targetName, out timeInterval);

                ActionStack configInfo = snippet.UpdateOutline(failureReason, false);
                // No matching configuration yields an empty string rather than a collector ID, and
                // the finally block still releases the tracker.
                if (configInfo == null)
                {
                    return string.Empty; // Cannot find a matcing configuration.
                }

                // Create collector.
                var collector = ShowStore(configInfo.CollectorMode, configInfo.SessionID, configInfo.HubSessionID, configInfo.MagnetoID, configInfo.SentinelID, configInfo.HubSentinelID);
                // The aggregation setting comes from the stored configuration, so an imported
                // collector aggregates the same way the stored session did.
                collector.AggregateRequests = configInfo.AggregateSampleRequests;

                // Both calls take the new collector's Entities and Hosts. The first call adds the
                // device tree and the second adds the file's time interval, so they must run after
                // the collector exists and before ExtractTemplate.
                configInfo.ToggleStore(collector.Entities, collector.Hosts, device);
                configInfo.HideSymbol(collector.Entities, collector.Hosts, timeInterval.Start, timeInterval.End, 2, -1);

                collector.ExtractTemplate(configInfo);

                if (string.IsNullOrEmpty(targetName))
                {
                    if (!string.IsNullOrWhiteSpace(collector.TargetHost.HostName) && DeploymentToken.NavigateCondition(collector.TargetHost.HostName, StubToken.NavigateCondition(3637)))
                    {
                        targetName = collector.TargetHost.HostName;
                    }
                    else
                        targetName = collector.TargetHost.IPAddress.ToString();
                }

                // OriginalTarget is set before the alias lookup, so it keeps the bare target name.
                collector.RegisterPackage.OriginalTarget = targetName;
                var metadata = ConfigProvider.PrintAddin(targetName, false);
                var alias = metadata.Alias;
                // A metadata alias overwrites AliasName only when it is non-empty, so an existing
                // alias survives an empty lookup.
                if (!string.IsNullOrEmpty(alias))
                {
                    collector.TargetHost.AliasName = alias;
                }

                // Start and stop come from the keys of the first and last SampleSets entries in
                // enumeration order. First() throws when no sample set was loaded, and the finally
                // block still runs.
                collector.FirstStartedAt = collector.Entities.SampleSets.First().Key;
                collector.StoppedAt = collector.Entities.SampleSets.Last().Key;

                collector.RegisterPackage.CloseDialog();

                // Together with Paused below, this leaves the collector idle and needing an import
                // before it can start.
                collector.RequiresImportToStart = true;

                collector.Status = CollectorStatus.Paused;
                // beansEditor is optional; when it is null the collector is simply not registered there.
                beansEditor?.RegisterPackage(collector, collector.TargetHost, 0);

                ListToolbox(collector);

                // Progress is reported on a 0 to 1 scale here: 0 at the start of a phase and 1F
                // when done.
                localProgress.UpdateProgress(1F, string.Empty);

                return collector.CollectorID;
            }
            finally
            {
                // The progress tracker is released on every exit path, including errors and the
                // early empty return, but only when HideSymbol is set. The release runs as a background
                // task handed to HideSymbol.Invoke.
                if (HideSymbol != null)
                {
                    Utils.SolutionEditorBitmapScope.UpdateOutline(Task.Run(() => ReleaseProgressAsync(localProgress)), HideSymbol.Invoke);
                }
            }
        }

        /// <summary>
        /// Only reads the tracker for loaderID, or null when none is registered. The entry stays in
        /// _notificationProgressInfos.
        /// </summary>
        public ProgressInfo ClearTreeNode(string loaderID)
        {
            ProgressInfo? progress;
            _notificationProgressInfos.TryGetValue(loaderID, out progress);
            return progress;
        }

        /// <summary>
        /// Loads samples from raw bytes into a new Local-mode collector. When persistence is ready
        /// it creates a stored session for it, and when importToDB is set it imports with two
        /// cancellation checkpoints. Returns the CollectorID, or an empty string after a
        /// cancellation.
        /// </summary>
        public string LoadPP2(byte[] fileBytes, string loaderID, int numOfSamples, bool importToDB, string newSessionID, string targetDescription, bool bWorkspace = false)
        {
            Seldevel.Model.ProgressInfo localProgress = null;

            if (loaderID != null)
            {
                _notificationProgressInfos.TryGetValue(loaderID, out localProgress);
            }

            if (localProgress == null)
            {
                localProgress = new Seldevel.Model.ProgressInfo(Transport);
            }

            try
            {
                // No hub or Magneto IDs are given here (0 and null), unlike LoadPPSample, which
                // copies them from a stored configuration.
                ViewInvoker collector = ShowStore(CollectorMode.Local, newSessionID, 0, null, null, 0);

                // The stream wraps the whole array and is disposed right after the load.
                // EnableDirectory gets _resources?.AllocateSolution only when the license status
                // is LicenseExpired, and an empty string otherwise. A null fileBytes fails here
                // inside the try, so the tracker is still released.
                using (var ms = new System.IO.MemoryStream(fileBytes, 0, fileBytes.Length))
                {
                    // Update progress before import.
                    localProgress.UpdateProgress(0, "Loading data from file ...");

                    // Load sample set from file & insert to collector.
                    // Won't import to DB.
                    SolutionSet.EnableDirectory(collector, ms, localProgress, EffectiveMode() == LicenseStatusMode.LicenseExpired ? _resources?.AllocateSolution : String.Empty, numOfSamples);
                }

                // Same host-name-or-IP fallback as in LoadPPSample.
                if (string.IsNullOrEmpty(targetDescription))
                {
                    if (!string.IsNullOrWhiteSpace(collector.TargetHost.HostName) && DeploymentToken.NavigateCondition(collector.TargetHost.HostName, StubToken.NavigateCondition(3637)))
                    {
                        targetDescription = collector.TargetHost.HostName;
                    }
                    else
                        targetDescription = collector.TargetHost.IPAddress.ToString();
                }

                // The session storage is attached below; until then the bare target is kept here.
                string originalTarget = targetDescription;
                // With an existing alias the description becomes "target (alias)". For example,
                // "srv01" with alias "Backup" gives "srv01 (Backup)", while originalTarget stays
                // "srv01".
                if (!string.IsNullOrEmpty(collector.TargetHost.AliasName))
                {
                    targetDescription = $"{targetDescription} ({collector.TargetHost.AliasName})";
                }

                // Without persistence this block is skipped, so the collector gets no configInfo
                // and keeps the AggregateRequests value it had after ShowStore.
                if (IsPersistenceInitialized())
                {
                    var configInfo = snippet.AllocateSolution(collector.SessionID, targetDescription);
                    configInfo.OriginalTarget = originalTarget;
                    // New sessions are ad hoc when StartNewSessionsAdHocMode is on; otherwise they
                    // are persisted locally.
                    SessionPersistenceMode persistenceMode = SettingStorage.GetServerSettings().AdHocSettings.StartNewSessionsAdHocMode ? SessionPersistenceMode.AdHoc : SessionPersistenceMode.PersistLocally;
                    configInfo.ExtractTemplate(persistenceMode);
                    var dynDnsUpdateMode = (Seldevel.Controller.DynamicDnsMode)SettingStorage.GetServerSettings().DynamicDnsSettings.UpdateMode;
                    configInfo.PrintAddin(dynDnsUpdateMode);

                    // configInfo is fully set up (persistence mode, DNS mode) before being handed
                    // to the collector, and AggregateSampleRequests is read only afterwards.
                    collector.ExtractTemplate(configInfo);
                    collector.AggregateRequests = configInfo.AggregateSampleRequests;
                }

                // The lookup key is targetDescription, which at this point may already carry the "
                // (alias)" suffix added above.
                var metadata = ConfigProvider.PrintAddin(targetDescription, false);
                var alias = metadata.Alias;
                if (!string.IsNullOrEmpty(alias))
                {
                    collector.TargetHost.AliasName = alias;
                }

                collector.FirstStartedAt = collector.Entities.SampleSets.First().Key;
                collector.StoppedAt = collector.Entities.SampleSets.Last().Key;

                // Import path: write to the database, aggregate, then finalize. Otherwise the
                // collector is left needing an import, as in LoadPPSample.
                if (importToDB)
                {
                    localProgress.UpdateProgress(0, "Importing to database ...");

                    // Insert to Database.
                    lock (collector.Entities)
                    {
                        // Holding the Entities lock makes this call exclusive with any other code
                        // that locks the same object, including the AllocateSolution call below.
                        collector.RegisterPackage.CleanComponent(collector.Entities, collector.Hosts, localProgress);
                    }

                    // First cancellation checkpoint, after the database write. The stored session
                    // is deleted when persistence is ready, and the caller gets an empty string
                    // instead of an ID.
                    if (localProgress.CancelTokenSource.IsCancellationRequested)
                    {
                        if (IsPersistenceInitialized())
                        {
                            string dsb = DeleteSession(collector.SessionID);
                        }

                        return string.Empty;
                    }

                    // Aggregation is skipped entirely in workspace mode.
                    if (!bWorkspace)
                    {
                        // (Scenario) the workspace option makes almost no difference on the performance of ProcessSampleSetAggregation(), the only important part
                        // is the loading the aggregation options. Here we need the smooth option to be false when MagHub Workspace mode is enabled.
                        collector.ProcessSampleSetAggregation(localProgress);
                    }

                    // Second checkpoint, because aggregation can run long and may be cancelled as
                    // well.
                    if (localProgress.CancelTokenSource.IsCancellationRequested)
                    {
                        if (IsPersistenceInitialized())
                        {
                            string dsf = DeleteSession(collector.SessionID);
                        }

                        return string.Empty;
                    }

                    // Runs only after both checkpoints pass, so a cancelled import never reaches
                    // this step or the finalizing calls below.
                    collector.RegisterPackage.IncreaseReference();

                    lock (collector.Entities)
                    {
                        collector.Entities.AllocateSolution();
                    }

                    // On this path ListToolbox is called only after a completed import, whereas
                    // LoadPPSample calls it every time it succeeds.
                    ListToolbox(collector);
                }
                else
                {
                    collector.RegisterPackage.CloseDialog();

                    collector.RequiresImportToStart = true;
                }

                // Both paths end with the collector paused, whether or not it was imported.
                collector.Status = CollectorStatus.Paused;

                beansEditor?.RegisterPackage(collector, collector.TargetHost, 0);

                localProgress.UpdateProgress(1F, string.Empty);

                return collector.CollectorID;
            }
            finally
            {
                if (HideSymbol != null)
                {
                    Utils.SolutionEditorBitmapScope.UpdateOutline(Task.Run(() => ReleaseProgressAsync(localProgress)), HideSymbol.Invoke);
                }
            }
        }

        private bool RemoveClient(uint clientID, bool force)
        {
            return true;
        }

        /// <summary>
        /// Linear scan of Collectors only, comparing SessionID through
        /// ConditionDictionary.NavigateCondition. Returns the first match in enumeration order, or
        /// null. _outputProxyNodes is not searched.
        /// </summary>
        public ViewInvoker IncreaseCommand(string sessionID)
        {
            foreach (KeyValuePair<string, ViewInvoker> p in Collectors)
            {
                if (ConditionDictionary.NavigateCondition(p.Value.SessionID, sessionID))
                {
                    return p.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up the ID in Collectors first, then in _outputProxyNodes. Returns null when neither holds it.
        /// </summary>
        public ViewInvoker AttachConnection(string collectorID)
        {
            ViewInvoker? collector;
            Collectors.TryGetValue(collectorID, out collector);
            if (collector == null)
            {
                _outputProxyNodes.TryGetValue(collectorID, out collector);
            }

            return collector;
        }

        /// <summary>
        /// Checks Collectors only, so an ID held only in _outputProxyNodes gives false here, while
        /// AttachConnection would find it.
        /// </summary>
        public bool ContainsCollectorKey(string collectorID)
        {
            return Collectors.ContainsKey(collectorID);
        }

        /// <summary>
        /// Calls Close(false) on the first dictionary that holds the ID, and this method does not
        /// remove the entry itself. An unknown ID is ignored unless throwIfMissing is set.
        /// </summary>
        protected void RemoveMemory(string collectorID, bool throwIfMissing = false)
        {
            if (Collectors.ContainsKey(collectorID))
            {
                Collectors[collectorID].Close(false);
                return;
            }

            if (_outputProxyNodes.ContainsKey(collectorID))
            {
                CollectorStatus status = _outputProxyNodes[collectorID].Close(false);
                return;
            }

            if (throwIfMissing) throw new Exception("Collector does not exist.");
        }

        public long GetSampleCountForSession(string sessionID)
        {
            return snippet.ExtractTemplate(sessionID);
        }

        public ISessionSnapshot[] GetAllStoredSessions()
        {
            return DisconnectRegistry();
        }

        /// <summary>
        /// The work runs synchronously before the task is created, so a persistence error is thrown
        /// directly to the caller rather than stored in the task.
        /// </summary>
        public Task<ISessionSnapshot[]> GetAllStoredSessionsAsync()
        {
            return Task.FromResult(GetAllStoredSessions());
        }

        private ISessionSnapshot[] DisconnectRegistry()
        {
            if (!IsPersistenceInitialized())
            {
                throw new Exception("Internal Server Error");
            }
            ISessionSnapshot[] sessions = snippet.RegisterPackage();
            // Merges both collector dictionaries into one map keyed by SessionID. ToDictionary
            // throws if two collectors share a SessionID or if one has a null SessionID.
            Dictionary<string, ViewInvoker> collReg = Collectors.Values.Concat(_outputProxyNodes.Values).ToDictionary(c => c.SessionID, c => c);
            foreach (ISessionSnapshot session in sessions)
            {
                // Running maps to Active and Paused maps to Pause. Any other status, or no live
                // collector, falls through to Stopped_AdHoc or Stopped_Persist depending on the
                // stored persistence mode. For example, an AdHoc session with no collector reports
                // Stopped_AdHoc.
                SessionState state = SessionState.Unknown;
                if (collReg.ContainsKey(session.SessionID))
                {
                    ViewInvoker coll = collReg[session.SessionID];
                    if (coll.Status == CollectorStatus.Running)
                    {
                        state = SessionState.Active;
                    }
                    else if (coll.Status == CollectorStatus.Paused)
                    {
                        state = SessionState.Pause;
                    }
                }

                if (state == SessionState.Unknown)
                {
                    state = session.PersistenceMode == SessionPersistenceMode.AdHoc ? SessionState.Stopped_AdHoc : SessionState.Stopped_Persist;
                }

                session.State = state;
            }
            return sessions;
        }

        public bool HasStoredSessions()
        {
            return snippet.RegisterTextFile();
        }

        /// <summary>
        /// With blocking=false the work is started on the thread pool and not awaited, so the
        /// caller returns at once and never sees exceptions from CloseDialog.
        /// </summary>
        public void IncrementAdHocLoadCycles(int deleteThreshold, bool blocking = true)
        {
            if (!IsPersistenceInitialized())
            {
                throw new Exception("Internal Server Error");
            }
            if (blocking)
            {
                snippet.CloseDialog(deleteThreshold);
            }
            else
            {
                Task.Run(() => snippet.CloseDialog(deleteThreshold));
            }
        }

        public void SearchControl()
        {
            _imageProvider.Join();
        }

        /// <summary>
        /// Only collectors in Collectors are checked; the ones in _outputProxyNodes are left out.
        /// </summary>
        public ICollector[] DisableSymbol()
        {
            // Any status other than Uninitialized counts, including Paused.
            List<ICollector> collList = new List<ICollector>();
            foreach (KeyValuePair<string, ViewInvoker> kvp in Collectors)
            {
                var collector = kvp.Value;
                if (collector.Status != CollectorStatus.Uninitialized)
                {
                    collList.Add(collector);
                }
            }
            return collList.ToArray();
        }

        public void PauseAllRunningCollectors()
        {
            // ToList takes a snapshot, so pausing a collector does not affect the enumeration of
            // the live dictionary. Null entries are skipped.
            foreach (var collector in Collectors.Values.ToList())
            {
                if (collector != null && collector.Status == CollectorStatus.Running)
                {
                    collector.Pause();
                }
            }
        }

        public string[] GetRunningCollectorsIDs()
        {
            // Returns the SessionID values of running collectors, not their CollectorID keys.
            return Collectors.Values.Where(c => c.Status == CollectorStatus.Running).Select(c => c.SessionID).ToArray();
        }

        public Task<string> DeleteSessionAsync(string sessionID)
        {
            // Unlike GetAllStoredSessionsAsync, this runs on the thread pool, so a persistence
            // error surfaces in the returned task.
            return Task.Run(() => DeleteSession(sessionID));
        }

        public string DeleteSession(string sessionID)
        {
            if (!IsPersistenceInitialized())
            {
                throw new Exception("Internal Server Error");
            }

            // This matches the session ID against CollectorID, not against SessionID. The
            // stored session is deleted whether or not a collector matched.
            ViewInvoker? collector = Collectors.Values.FirstOrDefault(c => c.CollectorID == sessionID);
            if (collector != null)
            {
                RemoveMemory(collector.CollectorID);
            }

            return snippet.EnableDirectory(sessionID);
        }

        public IMetaStuff GetSettingMetaUI(string metaUIType)
        {
            if (SettingStorage != null)
            {
                return SettingStorage.GetServerMetaStuff(metaUIType);
            }

            return null;
        }

        public void SaveMetaSettings(MetaUI.MetaSettings settings)
        {
            // The settings are written into a fresh ServerSettings and saved first. ShowTemplate
            // must run after the save because it reads the settings back from SettingStorage.
            var settingStorageWriteable = new ServerSettings();
            settings.Save(settingStorageWriteable);
            SettingStorage.SaveServerSettings(settingStorageWriteable);
            ShowTemplate();
        }

        private void ShowTemplate()
        {
            // Refreshes the default configuration ID and trace interval, then reapplies each
            // collector's own configuration. When ad-hoc mode is off, it also switches every
            // collector in Collectors to PersistLocally. Collectors in _outputProxyNodes are not
            // touched.
            ServerConfiguration defConfig = SettingStorage.GetServerConfiguration(ProjectInfo.captionInstance);
            DefaultConfigurationID = defConfig.ID;
            DefaultTraceInterval = defConfig.Engine.TraceInterval;

            var statelessMode = SettingStorage.GetServerSettings().AdHocSettings.StartNewSessionsAdHocMode;

            foreach (var collector in Collectors)
            {
                collector.Value.SetConfiguration(collector.Value.ConfigurationID);
                if (!statelessMode)
                {
                    var meta1 = collector.Value.SetPersistenceMode(SessionPersistenceMode.PersistLocally);
                }
            }

            // The event is raised only when it has subscribers, and only after every collector has
            // been updated.
            if (SettingsChangedEvent != null)
            {
                var args = new SettingsChangedEventArgs();
                SettingsChangedEvent(args);
            }

            // The MagHub clients are refreshed and flex migration is restarted with the new flag
            // after subscribers have been notified.
            _eventSubscriber.UpdateMagHubClients(true);

            bool isFlexEnabled = SettingStorage.GetServerSettings().FlexMigrationEnabled;
            StartFlexMigration(isFlexEnabled);
        }

        public IBaseConfiguration[] GetConfigurations()
        {
            return SettingStorage.GetServerConfigurations();
        }

        public ICloudConnectSessionInfo[] GetCloudConnectSessionInfos()
        {
            // Only cloud-connect collectors in Collectors are reported, each converted by
            // ListQueue.
            return Collectors.Values.Where(c => c.IsCloudConnect()).Select(ListQueue).ToArray();
        }

        public Task<ISentinelConnectionInfo> GetSentinelConnectionInfo()
        {
            var sentinelConnectionInfo = new SentinelConnectionInfo();

            // A missing subscriber or Sentinel client reports Disabled with an empty error message
            // instead of throwing.
            sentinelConnectionInfo.ConnectionState = _eventSubscriber?.SentinelClient?.ConnectionState ?? MagHubClientConnectionState.Disabled;
            sentinelConnectionInfo.LastConnectionErrorMessage = _eventSubscriber?.SentinelClient?.LastConnectionErrorMessage ?? string.Empty;
            // The sentinel session count is the number of entries in _outputProxyNodes, while the Magneto count
            // below is the number of cloud-connect collectors in Collectors.
            sentinelConnectionInfo.OpenSentinelSessions = _outputProxyNodes.Count;

            return Task.FromResult<ISentinelConnectionInfo>(sentinelConnectionInfo);
        }

        public Task<IMagnetoConnectionInfo> GetMagnetoConnectionInfo()
        {
            var magnetoConnectionInfo = new MagnetoConnectionInfo();

            // Same null handling as the Sentinel info, applied to the Magneto client.
            magnetoConnectionInfo.ConnectionState = _eventSubscriber?.MagnetoClient?.ConnectionState ?? MagHubClientConnectionState.Disabled;
            magnetoConnectionInfo.LastConnectionErrorMessage = _eventSubscriber?.MagnetoClient?.LastConnectionErrorMessage ?? string.Empty;
            magnetoConnectionInfo.OpenMagnetoSessions = Collectors.Count(c => c.Value.IsCloudConnect());

            return Task.FromResult<IMagnetoConnectionInfo>(magnetoConnectionInfo);
        }

        public async Task<string> EnableMagnetoFromLicense(string magnetoName)
        {
            var success = await LicenseCreator.EnableMagnetoFromLicense(this, magnetoName);
            // A null result gives an empty string; otherwise the second tuple item is returned.
            return success != null ? success.Value.Item2 : string.Empty;
        }

        public async Task UpdateAgentFromConfig(CloudConnectAgentConfig config)
        {
            // The settings are read before the await, and that same object is changed and saved if
            // a link comes back.
            ServerSettings settings = SettingStorage.GetServerSettings();
            Logger.Info($"Updating Cloud Agent with new configuration received from server.");

            // The agent link is saved and handed to _eventSubscriber only when Cloud Connect returns one
            // for the new config. Otherwise the current settings stay as they are.
            var fs = await _eventSubscriber.GetAutoSentinelLinkFromConfig(config);
            if (fs != null)
            {
                settings.CloudServerSettings.AgentLinkID = fs;
                SettingStorage.SaveServerSettings(settings);

                _eventSubscriber.TemplateInfoScope(fs);
            }
            else
            {
                // current license on server is missing magneto.
            }
        }

        public Task<ISessionSnapshot[]> GetUnloadedMagnetoSessions()
        {
            // Returns an empty array when the Magneto client setting is off or the client has no
            // unique ID yet. Otherwise it returns only the stored sessions for that ID that pass
            // UncheckComponent.
            if (!SettingStorage.GetServerSettings().CloudServerSettings.IsMagnetoClient)
            {
                return Task.FromResult(new ISessionSnapshot[0]);
            }

            string? magnetoId = _eventSubscriber?.MagnetoClient?.MagnetoUniqueID;
            if (magnetoId == null)
            {
                return Task.FromResult(new ISessionSnapshot[0]);
            }

            return Task.FromResult(snippet.PrintAddin(magnetoId).Where(UncheckComponent).ToArray());
        }

        public Task<bool> IsMagnetoEnabledAsync()
        {
            return Task.FromResult(IsMagnetoEnabled());
        }

        public bool IsMagnetoEnabled()
        {
            return SettingStorage.GetServerSettings().CloudServerSettings.IsMagnetoClient;
        }

        public Task<bool> IsSentinelEnabledAsync()
        {
            return Task.FromResult(IsSentinelEnabled());
        }

        public bool IsSentinelEnabled()
        {
            return SettingStorage.GetServerSettings().CloudServerSettings.IsSentinelClient;
        }

        public async Task<IEnumerable<ClientSentinelInfo>> GetSentinels()
        {
            if (SettingStorage.GetServerSettings().CloudServerSettings.IsSentinelClient)
            {
                try
                {
                    // Errors are logged with the full exception and then rethrown unchanged, so
                    // callers still see the failure.
                    var sentinels = _eventSubscriber.SentinelClient.CreateGetSentinelsRequest();
                    return (await sentinels.Send()).Select(ClientSentinelInfo.FromSentinelInfo);
                }
                catch (Exception exception)
                {
                    LogWrapper.Error("Failed to retrieve list of sentinels from server. " + exception);
                    throw;
                }
            }

            return new ClientSentinelInfo[0];
        }

        public async Task<int> GetSentinelCount()
        {
            if (SettingStorage.GetServerSettings().CloudServerSettings.IsSentinelClient)
            {
                try
                {
                    var sentinelCount = _eventSubscriber.SentinelClient.CreateGetSentinelCountRequest();
                    // Returns the server's count; 0 is returned only when the Sentinel client
                    // setting is off.
                    return await sentinelCount.Send();
                }
                catch (Exception exception)
                {
                    LogWrapper.Error("Failed to retrieve the number of sentinels from server. " + exception);
                    throw;
                }
            }

            return 0;
        }

        public async Task<bool> StartLndOnSentinel(long sentinelID, string requestGuid, bool useArp, bool useSsdp, bool useSubnetping, bool useZeroconf)
        {
            if (SettingStorage.GetServerSettings().CloudServerSettings.IsSentinelClient)
            {
                try
                {
                    // The sentinel ID, request GUID and the four discovery switches are passed
                    // through to the request as given.
                    var startLNDRequest = _eventSubscriber.SentinelClient.CreateStartSlaveLanDiscoveryRequest(sentinelID, requestGuid, useArp, useSsdp, useSubnetping, useZeroconf);
                    // if a sentinel was not found, the request throws a prompt.
                    return await startLNDRequest.Send();
                }
                catch (Exception exception)
                {
                    LogWrapper.Error("Failed to start LND on sentinel. " + exception);
                    throw;
                }
            }

            return false;
        }

        public async Task<bool> StopLndOnSentinel(long sentinelID, string requestGuid)
        {
            if (SettingStorage.GetServerSettings().CloudServerSettings.IsSentinelClient)
            {
                // Unlike the start call, this has no try/catch, so send failures reach the caller
                // without being logged here.
                var stopLNDRequest = _eventSubscriber.SentinelClient.CreateStopSlaveLanDiscoveryRequest(sentinelID, requestGuid);
                // if a sentinel was not found, the request throws a prompt.
                return await stopLNDRequest.Send();
            }

            return false;
        }

        public async Task<ClientSentinelInfo> CreateSentinel(string sentinelName)
        {
            if (SettingStorage.GetServerSettings().CloudServerSettings.IsSentinelClient)
            {
                // The result is built from the request's ClientSentinelInfo, which is read only
                // after Send completes.
                var sentinel = _eventSubscriber.SentinelClient.CreateRegisterSentinelRequest(sentinelName);
                await sentinel.Send();
                return ClientSentinelInfo.FromSentinelInfo(sentinel.ClientSentinelInfo);
            }
            return null;
        }

    }
}
