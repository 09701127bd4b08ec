using AngleSharp.Html.Parser;
using CoreLib;
using Seldevel.Common;
using Seldevel.ExceptionManagement;
using MagHubClient;
using MagHubShared;
using MagHubShared.Messaging.Messages.HubMessages;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.Messaging.Messages.SentinelMessages;
using MagHubShared.SessionSyncState;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Remoting;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Utils;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Settings.Server;

namespace Seldevel.Controller
{
    public class MagHubService : IDisposable
    {
        public event BookmarkContext MagnetoClientChanged;

        public event Action<Exception> ContextException, LogSilentException;

        public event Action<StreamConnectionResult> MagnetoConnectionRejected;

        public event Action<StreamConnectionResult, SentinelClient> SentinelConnectionRejected;

        public event Action NewMagnetoConfigured;

        public event Action MagnetoConnectionEstablished;

        public event Action<SentinelClient> SentinelConnectionEstablished;

        public event Action<SentinelDeletedMessage> SentinelClientDeleted;

        public event Action<SentinelSessionSyncState[]> SentinelSessionSyncStatesUpdated;

        public event Action<SessionDeletedMessage> SessionDeletedMessage;

        public event Action<SentinelSupportTicketMessage> SentinelSupportTicketMessage;

        public event Action<UpdateClientVersionMessage> UpdateClientVersionMessage;

        public event Action<SentinelDeletedMessage> MagnetoClientSentinelDeleted;

        public event DockingPaneSettings MagnetoClientConnectionChanged;

        public event SentinelClientConnectionChangedHandler SentinelClientConnectionChanged;

        public event Action<BetaEndedMessage> BetaHasEnded;

        public Func<Exception, ExceptionBundle> CreateBundleFromException { get; set; }

        public event SentinelOfflineNotificationHandler NotificationAboutOfflineSentinelMessage;

        public event MagnetoSentinelOnlineStatusChangedHandler MagnetoSentinelOnlineStatusChanged;

        public event Action<LndRequestMessage> LndRequest;

        public event Action<LndStopMessage> LndStop;

        public event Action<AdminSessionAppropriationMessage> AdminSessionAppropriation;

        public event Action<LndDataMessage> LndDataFromSentinel;

        public Action<string, bool> UseMagHubConfigUrlRequest { get; set; }

        public SentinelClient SentinelClient => _sentinelClient;
        public MagnetoClient MagnetoClient => _magnetoClient;

        MagnetoClient _magnetoClient;
        SentinelClient _sentinelClient;

        readonly Seldevel.Settings.SettingStorage _settingStorage;
        readonly Seldevel.Settings.SettingStorage _sentinelSettingStorage;
        readonly CollectorFactory _createNewTraceDelegate;
        readonly GetRegisteredSessionSyncStatesDelegate _getRegisteredSessionSyncStates;
        readonly List<PacketGenerator.PacketGenInfo> _packetGenInfos;
        readonly LineContext _magHubSettingSaveThrottler;
        readonly ResourceFactory _dnsResolver;
        readonly HttpClient _httpClient;

        string CLOUDCONNECT_URL => _settingStorage.GetServerSettings().CloudServerSettings.CloudConnectUrl;

        public MagHubService(
            ResourceFactory dnsResolver,
            List<PacketGenerator.PacketGenInfo> packetGenInfos,
            SettingStorage settingStorage,
            SettingStorage sentinelSettingStorage,
            CollectorFactory createNewTraceDelegate,
            GetRegisteredSessionSyncStatesDelegate getRegisteredSessionSyncStates)
        {
            _dnsResolver = dnsResolver;
            _packetGenInfos = packetGenInfos;
            _sentinelSettingStorage = sentinelSettingStorage;
            _settingStorage = settingStorage;
            _createNewTraceDelegate = createNewTraceDelegate;
            _getRegisteredSessionSyncStates = getRegisteredSessionSyncStates;
            // Saves routed through this throttler are spaced at 300 ms, and errors are raised
            // through ContextException.
            _magHubSettingSaveThrottler = new LineContext(TimeSpan.FromMilliseconds(300), ex => ContextException?.Invoke(ex));
            // Clients are built from stored settings at construction but are not connected.
            // Connections start only when UpdateMagHubClients is called with true.
            UpdateMagHubClients(false);
            _httpClient = new HttpClient();
        }

        public async Task<string> GetNewAgentConfigLink(string linkUsedOnDifferentMachine)
        {
            var uriBuilder = new UriBuilder(CLOUDCONNECT_URL) { Path = "Agent/FromLink" };
            uriBuilder.SetQuery(new Dictionary<string, string> { { "linkUsedOnDifferentMachine", linkUsedOnDifferentMachine } });
            var url = uriBuilder.ToString();
            var resultString = await _httpClient.GetStringAsync(url);
            var resultObject = JsonConvert.DeserializeObject<MagicAgentEnablementResponse>(resultString);
            // A response without Success becomes an exception carrying the server's message, and
            // no link is returned.
            if (!resultObject.Success)
                throw new Exception(resultObject.ErrorMessage);

            var config = resultObject.SentinelConfigUrl;
            return config;
        }

        public async Task<bool> EnableMagnetoFromLicense(string licenseKey, string magnetoName, string machineID)
        {
            var uriBuilder = new UriBuilder(CLOUDCONNECT_URL) { Path = "License/CheckAndActivate" };
            uriBuilder.SetQuery(new Dictionary<string, string> { { "licenseKey", licenseKey }, { "magnetoName", magnetoName }, { "machineID", machineID } });
            var url = uriBuilder.ToString();
            var resultString = await _httpClient.GetStringAsync(url);
            var resultObject = JsonConvert.DeserializeObject<LicenseKeyEntitlementResponse>(resultString);
            if (!resultObject.Success)
                throw new Exception("Error checking if license is available: " + resultObject.ErrorMessage);

            // UseMagHubConfigUrlRequest must be assigned before activation. If it is null, the
            // call throws after the licence has already been activated on the hub.
            UseMagHubConfigUrlRequest(resultObject.MagnetoConfigUrl, true);

            return true;

        }

        public async Task<bool> ActivateMagneto(string activationID, string magnetoName, string machineID)
        {
            var uriBuilder = new UriBuilder(CLOUDCONNECT_URL) { Path = "License/Activate" };
            uriBuilder.SetQuery(new Dictionary<string, string> { { "activationID", activationID }, { "magnetoName", magnetoName }, { "machineID", machineID } });
            var url = uriBuilder.ToString();
            var resultString = await _httpClient.GetStringAsync(url);
            var resultObject = JsonConvert.DeserializeObject<LicenseKeyEntitlementResponse>(resultString);
            if (!resultObject.Success)
                throw new Exception("Error checking if license is available: " + resultObject.ErrorMessage);

            UseMagHubConfigUrlRequest(resultObject.MagnetoConfigUrl, true);

            return true;

        }

        public async Task<string> GetAutoSentinelLinkFromConfig(CloudConnectAgentConfig config)
        {
            var uriBuilder = new UriBuilder(CLOUDCONNECT_URL) { Path = $"Agent/AgentLinkFromPermanentLinkID/{config.ConfigLinkID}" };
            uriBuilder.SetQuery(new Dictionary<string, string> { { "agentName", config.AgentName }, { "machineID", config.MachineID } });
            var url = uriBuilder.ToString();
            // An answer without a "link" field gives null rather than an exception.
            var j = JObject.Parse(await _httpClient.GetStringAsync(url));
            var link = j.Value<string>("link");
            return link;
        }

        public async Task<string> TestClientConnectionConfiguration(
            string configUrl,
            string machineID,
            MagHubConfigMode clientMode)
        {
            // Every failure is returned as a message string rather than thrown, including HTTP
            // errors from EnsureSuccessStatusCode. "OK" means the hub accepted the credentials.
            try
            {
                if (!MagHubConfigUrl.TryParse(configUrl, out var u))
                    return "Invalid configuration URL";
                // The URL's mode must match the requested mode. For example, a Sentinel URL is
                // refused when testing Magneto mode.
                if (u.Mode != clientMode)
                    return $"This configuration URL is not for {clientMode} mode";
                Uri apiUrl;
                if (clientMode == MagHubConfigMode.Magneto)
                    apiUrl = ApiUriBuilder.CreateMagnetoApiUri(u.MagHubServer, u.UniqueID, u.SecurityKey, machineID, "ServerAuthenticationTest");
                else
                    apiUrl = ApiUriBuilder.CreateSentinelApiUri(u.MagHubServer, u.UniqueID, u.SecurityKey, machineID, "ServerAuthenticationTest");
                var response = await _httpClient.GetAsync(apiUrl);
                response.EnsureSuccessStatusCode();
                var responseString = await response.Content.ReadAsStringAsync();
                try
                {
                    var responseObject = JsonConvert.DeserializeObject<MagHubAuthenticationTestResult>(responseString);
                    if (responseObject.Success)
                        return "OK";
                    else
                        return "Error: " + responseObject.ErrorMessage;
                }
                catch
                {
                    return "Server returned an invalid response";
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Closing runs on a background task, so the caller does not wait for it. Errors are routed
        /// to ContextException.
        /// </summary>
        public void CloseClients()
        {
            SolutionEditorBitmapScope.UpdateOutline(
                Task.Run(() =>
                {
                    if (_magnetoClient != null)
                        _magnetoClient.Close();
                    _sentinelClient?.Close();
                }),
                ContextException);
        }

        public void UpdateMagHubClients(bool startConnections)
        {
            SetupMagnetoClient(startConnections);
            SetupSentinelClient(startConnections);
        }

        /// <summary>
        /// Takes an agent configuration link received from Cloud Connect into use through
        /// UseMagHubConfigUrlRequest (stored in the settings, clients rebuilt and connected).
        /// </summary>
        public void TemplateInfoScope(string agentConfigUrl)
        {
            UseMagHubConfigUrlRequest(agentConfigUrl, false);
        }

        void HandleContextException(Exception ex)
        {
            ContextException?.Invoke(ex);
        }

        void SetupMagnetoClient(bool startConnections)
        {
            var clientConfigurationChanged = false;
            try
            {
                var cloudServerSettings = _settingStorage.GetServerSettings().CloudServerSettings;

                MagHubConfigUrl settingsMagnetoConfigUrl;
                MagHubConfigUrl.TryParse(cloudServerSettings.MagnetoConfigProtocolUrl, out settingsMagnetoConfigUrl);

                // A Magneto role with no parseable URL closes any existing client, reports the
                // error, and still raises MagnetoClientChanged if a client was dropped.
                if (settingsMagnetoConfigUrl == null)
                {
                    if (cloudServerSettings.IsMagnetoClient)
                    {
                        if (_magnetoClient != null)
                        {
                            _magnetoClient.Close();
                            _magnetoClient = null;
                            clientConfigurationChanged = true;
                        }
                        throw new Exception("Configured to be a Sentinel, but url is for a Magneto");
                    }
                }

                if (!cloudServerSettings.IsMagnetoClient && _magnetoClient != null)
                {
                    _magnetoClient.Close();
                    _magnetoClient = null;
                    clientConfigurationChanged = true;
                }

                if (cloudServerSettings.IsMagnetoClient && _magnetoClient != null)
                {
                    // A change of config URL tears down and rebuilds the client.
                    // NewMagnetoConfigured is raised before the close.
                    if (_magnetoClient.MagHubConfigUrl != settingsMagnetoConfigUrl)
                    {
                        NewMagnetoConfigured?.Invoke();
                        _magnetoClient.Close();
                        _magnetoClient = null;
                        clientConfigurationChanged = true;
                    }
                }

                if (cloudServerSettings.IsMagnetoClient && _magnetoClient == null)
                {
                    var key = settingsMagnetoConfigUrl.UniqueID;

                    MagHubClientSettings saveSettings;

                    // The lock is taken on the settings instance that GetMagHubClientSettings
                    // returns. It guards only callers that lock the same instance. A cursor of 0
                    // is added for an unseen UniqueID, so the indexer used below cannot throw for
                    // a missing key.
                    lock (saveSettings = _settingStorage.GetMagHubClientSettings())
                    {
                        if (!saveSettings.MagnetoLastMessageIDs.TryGetValue(key, out var i))
                        {
                            saveSettings.MagnetoLastMessageIDs.Add(key, 0);
                            _settingStorage.SaveMagHubClientSettings(saveSettings);
                        }
                    }

                    _magnetoClient = new MagnetoClient(
                        settingsMagnetoConfigUrl,
                        StubLoader.ProductInfo.AllocateSolution,
                        StubLoader.NavigateCondition.AllocateSolution,
                        saveSettings.MagnetoLastMessageIDs[settingsMagnetoConfigUrl.UniqueID],
                        _getRegisteredSessionSyncStates);

                    _magnetoClient.ContextException += HandleContextException;

                    _magnetoClient.ConnectionEstablished += () => MagnetoConnectionEstablished?.Invoke();
                    _magnetoClient.ConnectionRejected += r => MagnetoConnectionRejected?.Invoke(r);

                    _magnetoClient.MessageInboxObservable.OfType<ClientOnlineStatusChangeMessage>()
                        .SubscribeHandleExceptions(ProcessSentinelOnlineStatusChangedMessage, HandleContextException);

                    _magnetoClient.MessageInboxObservable.OfType<SessionDeletedMessage>()
                        .SubscribeHandleExceptions(msg => SessionDeletedMessage?.Invoke(msg), HandleContextException);

                    _magnetoClient.MessageInboxObservable.OfType<SentinelDeletedMessage>()
                        .SubscribeHandleExceptions(msg => MagnetoClientSentinelDeleted?.Invoke(msg), ex => ContextException?.Invoke(ex));

                    _magnetoClient.MessageInboxObservable.OfType<NotificationAboutOfflineSentinelMessage>()
                        .SubscribeHandleExceptions(NotificationAboutOfflineSentinelMessageHandler, HandleContextException);

                    _magnetoClient.MessageInboxObservable.OfType<LndDataMessage>()
                        .SubscribeHandleExceptions(ProcessLndDataFromSentinel, ex => ContextException?.Invoke(ex));

                    _magnetoClient.MessageInboxObservable.OfType<AdminSessionAppropriationMessage>()
                        .SubscribeHandleExceptions(HandleAdminSessionMessage, ex => ContextException?.Invoke(ex));

                    _magnetoClient.MessageInboxObservable.OfType<BetaEndedMessage>()
                        .SubscribeHandleExceptions(HandleBetaEndedMessage, ex => ContextException?.Invoke(ex));

                    _magnetoClient.ConnectionChanged += e => MagnetoClientConnectionChanged?.Invoke(
                        new MagnetoClientConnectionChangedArgs { State = e });

                    if (startConnections)
                        _magnetoClient.StartConnectionMaintainer();

                    // A newly built client always counts as a configuration change, even when
                    // startConnections is false and it is not yet connected.
                    clientConfigurationChanged = true;
                }

            }
            catch (Exception e)
            {
                HandleContextException(e);
            }

            // This is outside the try block, so subscribers still hear about a client that was
            // closed before an exception.
            if (clientConfigurationChanged)
                MagnetoClientChanged?.Invoke();
        }

        void ProcessLndDataFromSentinel(LndDataMessage data)
        {
            LndDataFromSentinel?.Invoke(data);
        }

        void NotificationAboutOfflineSentinelMessageHandler(NotificationAboutOfflineSentinelMessage msg)
        {
            NotificationAboutOfflineSentinelMessage?.Invoke(new SentinelOfflineNotificationArgs
            {
                IsConfigured = msg.IsConfigured,
                SentinelID = msg.SentinelID,
                SessionID = msg.SessionID,
                Message = msg.Message
            });

        }

        void ProcessSentinelOnlineStatusChangedMessage(ClientOnlineStatusChangeMessage msg)
        {
            MagnetoSentinelOnlineStatusChanged?.Invoke(new MagnetoSentinelOnlineStatusChangedArgs
            {
                SentinelUniqueID = msg.ClientUniqueID,
                IsOnline = msg.IsOnline
            });
        }

        void SetupSentinelClient(bool startConnections)
        {
            try
            {
                var cloudServerSettings = _settingStorage.GetServerSettings().CloudServerSettings;

                MagHubConfigUrl.TryParse(cloudServerSettings.SentinelConfigProtocolUrl, out var settingsSentinelConfigUrl);

                // The Magneto role takes precedence. A conflicting sentinel flag is cleared on the
                // in-memory settings object, not saved here, and the conflict is reported.
                if (cloudServerSettings.IsMagnetoClient)
                {
                    if (cloudServerSettings.IsSentinelClient)
                    {
                        cloudServerSettings.IsSentinelClient = false;
                        throw new Exception("Configured to be a Magneto, but url is for a Sentinel");
                    }
                }

                if (!cloudServerSettings.IsSentinelClient)
                {
                    _sentinelClient?.Close();
                    _sentinelClient = null;
                }

                // A Magneto URL configured for the sentinel role drops the sentinel client and
                // reports the conflict.
                if (settingsSentinelConfigUrl?.Mode == MagHubConfigMode.Magneto)
                {
                    if (cloudServerSettings.IsSentinelClient)
                    {
                        _sentinelClient?.Close();
                        _sentinelClient = null;
                        throw new Exception("Configured to be a Sentinel, but url is for a Magneto");
                    }
                }

                if (cloudServerSettings.IsSentinelClient && _sentinelClient != null)
                {
                    if (_sentinelClient.MagHubConfigUrl != settingsSentinelConfigUrl)
                    {
                        _sentinelClient.Close();
                        _sentinelClient = null;
                    }
                }

                if (cloudServerSettings.IsSentinelClient && _sentinelClient == null)
                {
                    // An unparseable sentinel URL gives a null config, and the empty string is
                    // then used as the cursor key.
                    var key = settingsSentinelConfigUrl?.UniqueID ?? ""; // Empty string for a broken Magneto url, which will error-out

                    MagHubClientSettings saveSettings;
                    lock (saveSettings = _settingStorage.GetMagHubClientSettings())
                    {
                        if (!saveSettings.SentinelLastMessageIDs.TryGetValue(key, out var i))
                        {
                            saveSettings.SentinelLastMessageIDs.Add(key, 0);
                            // We don't want to overwrite the messageID at object construction; we want to wait until after we've authenticated
                            _settingStorage.SaveMagHubClientSettings(saveSettings);
                        }
                    }

                    _sentinelClient = new SentinelClient(
                        settingsSentinelConfigUrl,
                        StubLoader.ProductInfo.AllocateSolution,
                        StubLoader.NavigateCondition.AllocateSolution,
                        saveSettings.SentinelLastMessageIDs[key]);

                    _sentinelClient.ContextException += HandleContextException;

                    _sentinelClient.SyncStatesUpdated += SentinelClient_SyncStatesUpdated;
                    _sentinelClient.ConnectionEstablished += () => SentinelConnectionEstablished?.Invoke(_sentinelClient);
                    _sentinelClient.ConnectionRejected += r => SentinelConnectionRejected?.Invoke(r, _sentinelClient);

                    _sentinelClient.MessageInboxObservable.OfType<SentinelDeletedMessage>()
                        .SubscribeHandleExceptions(HandleSentinelClientDeletedMessage, HandleContextException);

                    _sentinelClient.MessageInboxObservable.OfType<CreateNewSessionRequestMessage>()
                        .SubscribeHandleExceptions(CreateNewSessionMessageHandler, HandleContextException);

                    _sentinelClient.MessageInboxObservable.OfType<LndRequestMessage>()
                        .SubscribeHandleExceptions(HandleLndRequestMessage, HandleContextException);

                    _sentinelClient.MessageInboxObservable.OfType<LndStopMessage>()
                        .SubscribeHandleExceptions(HandleLndStopMessage, HandleContextException);

                    _sentinelClient.MessageInboxObservable.OfType<AdminSessionAppropriationMessage>()
                        .SubscribeHandleExceptions(HandleAdminSessionMessage, HandleContextException);

                    _sentinelClient.MessageInboxObservable.OfType<BetaEndedMessage>()
                        .SubscribeHandleExceptions(HandleBetaEndedMessage, HandleContextException);

                    _sentinelClient.MessageInboxObservable.OfType<SentinelSupportTicketMessage>()
                        .SubscribeHandleExceptions(this.HandleSentinelSupportTicketMessage, this.HandleContextException);

                    _sentinelClient.MessageInboxObservable.OfType<UpdateClientVersionMessage>()
                        .SubscribeHandleExceptions(this.HandleUpdateClientMessage, this.HandleContextException);

                    _sentinelClient.ConnectionStateChanged += e => SentinelClientConnectionChanged?.Invoke(
                        new SentinelClientConnectionChangedArgs { State = e });

                    if (startConnections)
                        _sentinelClient.StartConnectionMaintainer();
                }
            }
            catch (Exception e)
            {
                HandleContextException(e);
            }
        }

        void HandleSentinelClientDeletedMessage(SentinelDeletedMessage msg)
        {
            _sentinelClient.Close();
            SentinelClientDeleted?.Invoke(msg);
        }

        void HandleSentinelSupportTicketMessage(SentinelSupportTicketMessage msg)
        {
            this.SentinelSupportTicketMessage?.Invoke(msg);
        }

        void HandleUpdateClientMessage(UpdateClientVersionMessage msg)
        {
            UpdateClientVersionMessage?.Invoke(msg);
        }

        void SentinelClient_SyncStatesUpdated(SentinelSessionSyncState[] syncStates)
        {
            SentinelSessionSyncStatesUpdated?.Invoke(syncStates);
        }

        public ServerConfiguration UpdateSentinelConfiguration(string configID, string configJson, string genericPacketType)
        {
            var serverSettings = _sentinelSettingStorage.GetServerSettings();
            ServerConfiguration serverConfig;

            // The lookup, the create-or-update and the save happen under one lock on the settings
            // object, so two updates for the same ID cannot both add an entry.
            lock (serverSettings)
            {
                serverConfig = serverSettings.Configurations.FirstOrDefault(c => c.ID == configID);

                if (serverConfig != null)
                    SettingsBase.DeserializeInto(configJson, serverConfig);
                else
                {
                    serverConfig = new ServerConfiguration();
                    serverSettings.Configurations.Add(serverConfig);
                    SettingsBase.DeserializeInto(configJson, serverConfig);
                }

                // When the configured ping type is not among the known packet generators, a
                // replacement chosen from genericPacketType is used, so the saved config always
                // names a known ping type.
                if (!_packetGenInfos.Any(p => p.ID == serverConfig.Engine.PingTypeID))
                {
                    var first = DomainConverter.UpdateOutline(_packetGenInfos, genericPacketType);
                    serverConfig.Engine.PingTypeID = first;
                }

                _sentinelSettingStorage.SaveServerSettings(serverSettings);
            }

            return serverConfig;
        }

        /// <summary>
        /// The request is acknowledged to the hub before local handlers run, so the acknowledgement
        /// is sent even if a handler throws.
        /// </summary>
        void HandleLndRequestMessage(LndRequestMessage arg)
        {
            var msg = new LndRequestAcceptedMessage
            {
                RequestGuid = arg.RequestGuid,
                MagnetoUniqueID = arg.MagnetoUniqueID
            };

            SentinelClient?.PostOutboundMessage(msg);

            LndRequest?.Invoke(arg);
        }

        void HandleLndStopMessage(LndStopMessage arg)
        {
            LndStop?.Invoke(arg);
        }

        void HandleAdminSessionMessage(AdminSessionAppropriationMessage arg)
        {
            AdminSessionAppropriation?.Invoke(arg);
        }

        void HandleBetaEndedMessage(BetaEndedMessage msg)
        {
            BetaHasEnded?.Invoke(msg);
        }

        /// <summary>
        /// This method is async void, so nothing above it can observe failures. Every path is
        /// caught here, and the requester always gets a CreateNewSessionResultMessage, successful
        /// or not.
        /// </summary>
        async void CreateNewSessionMessageHandler(CreateNewSessionRequestMessage msg)
        {
            try
            {
                var configID = msg.ConfigID;
                var serverConfig = UpdateSentinelConfiguration(msg.ConfigID, msg.ConfigJson, msg.GenericPacketType);

                var pi = ConfigProvider.PrintAddin(msg.TargetDescription, false);
                // A target given without an address is resolved first. A resolution failure is
                // answered directly with an error result, and no collector is created.
                if (pi.IPAddress == null)
                {
                    try
                    {
                        var ip = await TreeNodeInvoker.RegisterPackage(_dnsResolver, pi);
                        pi.IPAddress = ip;
                    }
                    catch (Exception e)
                    {
                        _sentinelClient?.PostOutboundMessage(new CreateNewSessionResultMessage
                        {
                            SessionID = msg.SessionID,
                            RequestUniqueID = msg.RequestUniqueID,
                            SentinelID = msg.SentinelID,
                            SentinelUniqueID = msg.SentinelUniqueID,
                            SessionUniqueID = msg.SessionUniqueID,
                            MagnetoUniqueID = msg.MagnetoUniqueID,
                            ErrorMessage = "Unable to resolve " + pi.Hostname + " " + e.Message,
                            Successful = false
                        });

                        return;
                    }
                }

                // Any "S" characters are stripped and a single "S" prefix is added. For example,
                // both "S42" and "42" become "S42".
                var collector = _createNewTraceDelegate.Invoke(msg.TargetDescription, pi.IPAddress, pi.Hostname, configID, TimeSpan.FromMilliseconds(msg.TraceInterval), "S" + msg.SessionUniqueID.Replace("S", ""), msg.SessionID, CollectorMode.Sentinel, null, msg.SentinelUniqueID, msg.SentinelID, false);

                // The sync state is registered before the success reply, so the session is tracked
                // by the time the viewer learns that it exists.
                _sentinelClient?.AddSessionSyncState(new SentinelSessionSyncState
                {
                    SentinelID = msg.SentinelID,
                    SessionID = msg.SessionID,
                    SessionUniqueID = msg.SessionUniqueID,
                    OriginalTarget = msg.TargetDescription
                });

                _sentinelClient?.PostOutboundMessage(new CreateNewSessionResultMessage
                {
                    SessionID = msg.SessionID,
                    RequestUniqueID = msg.RequestUniqueID,
                    SentinelUniqueID = msg.SentinelUniqueID,
                    SentinelID = msg.SentinelID,
                    SessionUniqueID = msg.SessionUniqueID,
                    MagnetoUniqueID = msg.MagnetoUniqueID,
                    TargetHostname = pi.Hostname,
                    TargetIPAddress = pi.IPAddress.ToString(),
                    Successful = true
                });
            }
            catch (Exception e)
            {
                // Reporting the failure can itself throw, for example while posting. The inner
                // catch keeps that from escaping the async void method.
                try
                {
                    LogSilentException?.Invoke(e);
                    _sentinelClient?.PostOutboundMessage(new CreateNewSessionResultMessage
                    {
                        SessionID = msg.SessionID,
                        RequestUniqueID = msg.RequestUniqueID,
                        SentinelID = msg.SentinelID,
                        SentinelUniqueID = msg.SentinelUniqueID,
                        SessionUniqueID = msg.SessionUniqueID,
                        MagnetoUniqueID = msg.MagnetoUniqueID,
                        ErrorMessage = e.Message,
                        Successful = false
                    });
                }
                catch (Exception ex)
                {
                    HandleContextException(ex);
                }
            }
        }

        public void SetupCollectorAsMagneto(ViewInvoker cltr)
        {
            if (_magnetoClient == null)
                throw new Exception("Can't setup collector as magneto, no Magneto client connection is established.");

            // Outbound collector commands are relayed only while the collector has both a session
            // ID and a sentinel ID. Otherwise the error goes to the handler, and that message is
            // not forwarded.
            var commandSubscription = cltr.RemoveMemory()
                .Select(msg =>
                {
                    if (string.IsNullOrEmpty(cltr.SessionID))
                        throw new Exception("Keep up-to-date on messages from Magnet-O");
                    if (string.IsNullOrEmpty(cltr.SentinelID))
                        throw new Exception("Keep up-to-date on messages from Magnet-O");

                    return msg;
                })
                .SubscribeHandleExceptions(
                    msg => _magnetoClient.MagnetoMessageOutboxQueue.Post(msg),
                    ex => HandleContextException(ex));

            var announcementSubscription = _magnetoClient.MessageInboxObservable.OfType<BatchUpdateMessage>()
                .Where(msg => msg.SessionID == cltr.CleanComponent)
                .SubscribeHandleExceptions(msg => SentinelMessageHandler(cltr, msg), ex => HandleContextException(ex));

            // Both relay subscriptions end when the collector raises ToggleStore.
            cltr.ToggleStore += c =>
            {
                commandSubscription.Dispose();
                announcementSubscription.Dispose();
            };
        }


        /// <summary>
        /// Returns a persisted, increasing bundle ID. The increment and the save happen under the
        /// settings lock, so concurrent callers never get the same ID. For example, a stored 41
        /// returns 42 and saves 42.
        /// </summary>
        long GetNextSentinelExceptionBundleID()
        {
            var ss = _settingStorage.GetMagHubClientSettings();
            lock (ss)
            {
                var cloudID = ss.LastSentinelExceptionBundleID + 1;
                ss.LastSentinelExceptionBundleID = cloudID;
                _settingStorage.SaveMagHubClientSettings(ss);
                return cloudID;
            }
        }

        public ActionBlock<bool> GetSentinelStream(ViewInvoker cltr)
        {
            // BoundedCapacity 1 with MaxDegreeOfParallelism 1 means only one sync pass runs at a
            // time, and at most one further trigger is held. Triggers that arrive while the block
            // is full are not queued behind it. The bool payload is ignored, because each trigger
            // simply starts a pass.
            return new ActionBlock<bool>(async a =>
            {
                // While the sentinel client is disconnected, or once the collector is closed, a
                // trigger does nothing. The next trigger resumes from the cursors, which have not
                // moved.
                if (_sentinelClient?.IsConnected != true || cltr.Status == CollectorStatus.Closed)
                    return;
                try
                {
                    foreach (var s in GetMessagesSentinelStateSync(cltr))
                    {
                        // The closed check is repeated per message because closing can happen in
                        // the middle of a pass. Stopping the enumeration also stops the cursors
                        // from advancing further.
                        if (cltr.Status == CollectorStatus.Closed)
                            return;
                        // If the client was replaced or cleared during the pass, a completed false
                        // task stands in, so the await never dereferences null.
                        await (_sentinelClient?.SendOutboundMessage(s) ?? Task.FromResult(false));
                    }
                }
                catch (Exception e)
                {
                    this.ContextException?.Invoke(e);
                }



            },
            new ExecutionDataflowBlockOptions
            {
                BoundedCapacity = 1,
                MaxDegreeOfParallelism = 1
            });
        }

        public void SetupCollectorAsSentinel(ViewInvoker cltr)
        {
            if (_sentinelClient == null)
                throw new Exception("Can't setup collector as Sentinel, no Sentinel client connection is established.");

            var subscriptions = new CompositeDisposable();

            // Collector exceptions are reported to the hub with a new persisted CloudID. If the
            // client is offline, the bundle is stored locally under that CloudID instead, and the
            // catch-up stream later sends it once the sent ID falls behind.
            Action<Exception> handleCollectorException = ex =>
            {
                if (_sentinelClient != null)
                {
                    var bndl = CreateBundleFromException(ex);
                    bndl.CloudID = GetNextSentinelExceptionBundleID();
                    if (_sentinelClient.IsConnected)
                    {
                        _sentinelClient?.SendOutboundMessage(DirectoryOptions.NavigateCondition(bndl));
                    }
                    else
                    {
                        cltr.RegisterPackage.EnablePage(bndl.CloudID, bndl);
                    }
                }
            };

            cltr.UnregisterDrive += handleCollectorException;
            cltr.ToggleStore += s => subscriptions.Dispose();

            // Only a close message for this collector's session closes it. The exception handler
            // is detached first, so errors raised while closing are not reported as new bundles.
            _sentinelClient.SentinelSessionClosed += closeMsg =>
                {
                    if (closeMsg?.SessionID != cltr.CleanComponent)
                        return;
                    cltr.UnregisterDrive -= handleCollectorException;
                    cltr.Close();
                };

            // Every item posted to the collector's PathSample triggers a sync pass through the
            // bounded block above.
            var batch = GetSentinelStream(cltr);
            var disposable = cltr.PathSample.LinkTo(batch);
            subscriptions.Add(disposable);

            subscriptions.Add(_sentinelClient.MessageInboxObservable
                .OfType<IMagnetoMessageForSession>()
                .Where(cmd => cmd.SessionID == cltr.CleanComponent)
                .SubscribeHandleExceptions(
                    Observer.Create<IMagnetoMessageForSession>(
                        msg => MagnetoMessageHandler(cltr, msg),
                        err => HandleContextException(err),
                        () =>
                        {
                            // When the inbox completes, a collector that is not already closed is
                            // disposed.
                            if (cltr.Status != CollectorStatus.Closed)
                                cltr.Dispose();
                        }),
                    HandleContextException));
        }

        IEnumerable<ExceptionBundle> GetExceptionBundlesAfterCloudID(ViewInvoker cltr, long cloudID)
        {
            var bundles = cltr.RegisterPackage.SearchPane();
            var updatedBundles = new List<ExceptionBundle>();
            if (bundles.Any())
                updatedBundles = bundles.Where(x => x.CloudID > cloudID).ToList();

            // ShowStore is called after the bundles are collected, on every call, including when
            // there are none.
            cltr.RegisterPackage.ShowStore();
            return updatedBundles;
        }

        /// <summary>
        /// Builds the catch-up stream for one session. For each kind of data, it compares the
        /// collector's latest IDs with the IDs last sent to the hub. It yields messages only for
        /// kinds where the collector is ahead, in this order: exception bundles, hosts, routes,
        /// comments, sample sets. The sequence is lazy, so nothing is read until it is enumerated.
        /// </summary>
        public IEnumerable<BatchUpdateMessage> GetMessagesSentinelStateSync(ViewInvoker cltr)
        {
            var syncState = cltr.AttachConnection();
            var syncStateSentinel = _sentinelClient.GetSyncStateForSession(cltr.CleanComponent);

            // Exception bundles are sent only when the local bundle ID is ahead of the sent ID.
            // Each bundle goes in its own message.
            if (syncState.LastExceptionBundleID > syncStateSentinel.LastExceptionBundleID)
            {
                foreach (var bundle in GetExceptionBundlesAfterCloudID(cltr, syncStateSentinel.LastExceptionBundleID))
                {
                    var bundleMsgData = DirectoryOptions.NavigateCondition(bundle);
                    syncStateSentinel.LastExceptionBundleID = bundleMsgData.ObjectID;
                    yield return new BatchUpdateMessage
                    {
                        SessionID = cltr.CleanComponent,
                        ExceptionBundles = new[] { bundleMsgData }
                    };
                }
            }

            if (syncState.LastHostUpdateID > syncStateSentinel.LastHostUpdateID)
            {
                var hostsToSend = cltr.Hosts.GetHostsAfterUpdateNumber(syncStateSentinel.LastHostUpdateID);
                for (var j = 0; j < hostsToSend.Count; j++)
                {
                    var hostMd = DirectoryOptions.NavigateCondition(hostsToSend[j]);
                    syncStateSentinel.LastHostUpdateID = hostMd.ObjectID;
                    yield return new BatchUpdateMessage
                    {
                        SessionID = cltr.CleanComponent,
                        HostUpdates = new[] { hostMd }
                    };
                }
            }

            if (syncState.LastRouteID > syncStateSentinel.LastRouteID)
            {
                foreach (var route in cltr.ClearTreeNode(syncStateSentinel.LastRouteID, syncState.LastRouteID))
                {
                    var routeMd = DirectoryOptions.NavigateCondition(route);
                    syncStateSentinel.LastRouteID = routeMd.ObjectID;
                    yield return new BatchUpdateMessage
                    {
                        SessionID = cltr.CleanComponent,
                        NewRoutes = new[] { routeMd }
                    };
                }
            }

            if (syncState.LastCommentUpdateID > syncStateSentinel.LastCommentUpdateID)
            {
                foreach (var comment in cltr.IncreaseCommand(syncStateSentinel.LastCommentUpdateID))
                {
                    var commentMd = DirectoryOptions.NavigateCondition(comment);
                    syncStateSentinel.LastCommentUpdateID = commentMd.ObjectID;
                    yield return new BatchUpdateMessage
                    {
                        SessionID = cltr.CleanComponent,
                        CommentUpdates = new[] { commentMd }
                    };
                }
            }

            if (syncState.LastSampleSetID > syncStateSentinel.LastSampleSetID)
            {
                // Sample sets go out in chunks. A chunk is flushed every time it reaches 50
                // entries. After the loop, a remainder of more than 10 is sent as one chunk, and a
                // remainder of 1 to 10 is sent one message per set. For example, 123 sets are sent
                // as 50, 50 and 23. For 107 sets, 50 and 50 are sent as chunks, and then 7 single
                // messages follow.
                var batch = new SampleSetBatch { SampleSetMessageData = new List<SampleSetMessageData>() };

                foreach (var set in cltr.RemoveClient(syncStateSentinel.LastSampleSetID, syncState.LastSampleSetID))
                {
                    // Only sets in the range (sent cursor, local cursor] are forwarded. Anything
                    // the query returns outside that range is skipped, so a set is never sent
                    // twice and never sent ahead of the local state.
                    if (set.DbID <= syncStateSentinel.LastSampleSetID || set.DbID > syncState.LastSampleSetID)
                        continue;
                    var ssd = DirectoryOptions.NavigateCondition(set);
                    // The sentinel-side cursor advances as each item is produced, before the
                    // consumer sends it. Each category below follows this same pattern.
                    syncStateSentinel.LastSampleSetID = ssd.ObjectID;
                    batch.SampleSetMessageData.Add(ssd);

                    if (batch.SampleSetMessageData.Count >= 50)
                    {
                        yield return MakeSentinelBatch(cltr.CleanComponent, ref batch);
                    }
                }

                // This is a workaround to fix a time-sync issue associated with sample set notifications
                cltr.RegisterPackage.Check(syncStateSentinel.LastSampleSetID);

                if (batch.SampleSetMessageData.Count > 10)
                {
                    yield return MakeSentinelBatch(cltr.CleanComponent, ref batch);
                }

                // After a flush at 861, MakeSentinelBatch has already emptied the list, so this
                // block runs only for remainders of 10 or fewer.
                if (batch.SampleSetMessageData.Count > 0)
                {
                    foreach (var s in batch.SampleSetMessageData)
                    {
                        syncStateSentinel.LastSampleSetID = s.ObjectID;
                        yield return new BatchUpdateMessage
                        {
                            SessionID = cltr.CleanComponent,
                            NewSampleSets = new[] { s }
                        };
                    }
                }
            }
        }

        /// <summary>
        /// The batch is passed by ref because SampleSetBatch is a struct. Clearing the shared list
        /// here empties the caller's pending chunk, so the caller continues with an empty chunk.
        /// </summary>
        static BatchUpdateMessage MakeSentinelBatch(long sessionID, ref SampleSetBatch batch)
        {
            var batchMsg = new BatchUpdateMessage
            {
                SessionID = sessionID,
                NewSampleSets = batch.SampleSetMessageData.ToArray()
            };
            batch.SampleSetMessageData.Clear();
            return batchMsg;
        }

        /// <summary>
        /// This struct wraps only a list reference. Copies of it share the same list.
        /// </summary>
        struct SampleSetBatch
        {
            public List<SampleSetMessageData> SampleSetMessageData;
        }

        void MagnetoMessageHandler(ViewInvoker cltr, IMagnetoMessageForSession msg)
        {
            switch (msg)
            {
                case CloseMessage _:
                    cltr.Close();
                    break;
                case StartMessage _:
                    // An admin pause overrides remote start commands.
                    if (cltr.Status != CollectorStatus.AdminPaused)
                        cltr.Start();
                    break;
                case PauseMessage _:
                    // Pause is skipped when the collector is already paused by either means.
                    if (cltr.Status != CollectorStatus.Paused && cltr.Status != CollectorStatus.AdminPaused)
                        cltr.Pause();
                    break;
                case SetSettingsMessage settingsMessage:
                    // The stored configuration is updated before the collector is pointed at its
                    // ID, so the collector reads the new values.
                    UpdateSentinelConfiguration(settingsMessage.ConfigID, settingsMessage.ConfigJson, settingsMessage.GenericPacketType);
                    cltr.SetConfiguration(settingsMessage.ConfigID);
                    break;
                case TraceIntervalMessage traceInterValMessage:
                    cltr.SetTraceInterval(TimeSpan.FromMilliseconds(traceInterValMessage.Interval));
                    break;
                default:
                    throw new ArgumentException($"Unexpected message type: {msg.GetType()}");
            }
        }

        void SentinelMessageHandler(ViewInvoker cltr, BatchUpdateMessage msg)
        {
            SentinelMessageDataHandler(cltr, msg);
        }

        void SentinelMessageDataHandler(ViewInvoker cltr, object msg)
        {
            // Once the collector is closed, incoming data is dropped without error.
            if (cltr.Status == CollectorStatus.Closed)
                return;

            switch (msg)
            {
                case HostMessageData hostMd:
                    {
                        // Host 1 is never altered by remote updates.
                        if (hostMd.HostID != 1) // 1 is the ID for the original target
                        {
                            var ht = cltr.Hosts.GetHostByHostID(hostMd.HostID);
                            var ip = IPAddress.Parse(hostMd.IPAddress);

                            if (ht != null)
                            {
                                cltr.Hosts.SetAliasName(ht, hostMd.Alias);
                                cltr.Hosts.SetDnsHostName(ht, hostMd.Hostname);
                                if (hostMd.HostID == 1 && !ht.AllocateSolution(ip))
                                    cltr.DisableSymbol(ip, ConfigProvider.PrintAddin(cltr.OriginalTarget, false));
                            }
                            else
                            {
                                var newHt = new ReferenceContext(hostMd.HostID, hostMd.Hostname, ip, hostMd.Alias);
                                newHt.UpdateNumber = hostMd.ObjectID;
                                cltr.Hosts.AddHostWithKnownID(newHt);
                            }
                        }

                        break;
                    }
                case RouteMessageData routeMd:
                    {
                        // Failures while building or registering a route are ignored, so one bad
                        // route does not abort the rest of the batch.
                        try
                        {
                            var newRoute = new ContextEditor(routeMd.HostIDs.Select(id => cltr.Hosts.GetHostByHostID(id)).ToArray())
                            {
                                RouteID = routeMd.ObjectID,
                                IsComplete = true
                            };

                            lock (cltr.Entities)
                            {
                                if (cltr.Entities.Routes.RegisterTextFile(newRoute))
                                    cltr.TestFile(newRoute);
                            }
                        }
                        catch (Exception)
                        {
                            // Ignore this exception since we probably already have this route, which isn't a problem.
                        }

                        break;
                    }
                case SampleSetMessageData sampleSetMd:
                    {
                        ContextEditor activeRoute;
                        lock (cltr.Entities)
                        {
                            // When a route is not found among the loaded routes, the fallback
                            // lookup is used. If both fail, the sample set is rejected with an
                            // exception.
                            activeRoute = cltr.Entities.Routes.CloseDialog(sampleSetMd.RouteID) ?? cltr.RegisterPackage.SelectGroup(cltr.Entities, cltr.Hosts, sampleSetMd.RouteID);
                            if (activeRoute == null)
                            {
                                throw new Exception($"Can't find route with ID {sampleSetMd.RouteID} for host ID {cltr.RegisterPackage.OriginalTarget}");
                            }
                        }

                        TimeSpan traceInterval = TimeSpan.FromMilliseconds(sampleSetMd.TraceInterval);
                        // A trace interval longer than 10 minutes is treated as carrying an
                        // embedded timestamp, and it is scaled back by dividing by 10000. For
                        // example, 50,000,000 ms becomes 5,000 ms. Intervals of 10 minutes or less
                        // are used exactly as received.
                        if (traceInterval.TotalMinutes > 10d)
                        {
                            // Timestamp was added to trace interval to ensure uniqueness, we need to remove it to properly calculate the new date
                            traceInterval = TimeSpan.FromMilliseconds(sampleSetMd.TraceInterval / 10000);
                        }

                        // Latencies arrive as raw bytes holding 4-byte floats, so the float count
                        // is the byte length divided by 4. For example, 12 bytes give 3 latencies.
                        // BlockCopy is given the byte length, so any trailing bytes beyond a
                        // multiple of 4 would not fit into the array.
                        var latencies = new float[sampleSetMd.Latencies.Length / 4];

                        // Reinstantiate the float arrays on the other side
                        System.Buffer.BlockCopy(sampleSetMd.Latencies, 0, latencies, 0, sampleSetMd.Latencies.Length);

                        var sampleSet = new DirectoryHelper(sampleSetMd.IsStartTrace, sampleSetMd.SampleSetDateTime.CloneFile(), traceInterval, activeRoute) { IsComplete = true };

                        // Latencies are matched to hops purely by position. The i-th float goes to
                        // the i-th entry of activeRoute.Hosts in enumeration order, so the sender
                        // must write them in that same order. If a route has more hosts than
                        // latencies, indexing past the array throws.
                        var i = 0;
                        foreach (var kvp in activeRoute.Hosts)
                        {
                            sampleSet.HostLatencies[kvp.Key] = latencies[i];
                            i++;
                        }

                        lock (cltr.Entities)
                        {
                            cltr.Entities.SampleSets.QuoteActivator(sampleSet);
                        }

                        cltr.Check(this, sampleSet, sampleSetMd.ObjectID);

                        foreach (var hostAsDict in activeRoute.Hosts)
                        {
                            var ct = new OutlineAttribute(cltr.CollectorID, hostAsDict.Value.HostID, sampleSet.TraceDatime)
                            {
                                Latency = sampleSet.HostLatencies[hostAsDict.Key],
                                TraceComplete = true,
                                HopNumber = hostAsDict.Key,
                                RouteHosts = sampleSet.NavigateCondition.Hosts.GetHostIDs(),
                                TraceInterval = sampleSet.TraceInterval
                            };
                            cltr.CloseStream(ct);
                        }

                        break;
                    }
                case CommentMessageData commAnnouncement:
                    {
                        var comment = new TreeNodeDictionary
                        {
                            CommentID = commAnnouncement.CommentID,
                            Deleted = commAnnouncement.Deleted,
                            Contents = commAnnouncement.CommentValue,
                            Date = commAnnouncement.DateTime.CloneFile(),
                            UpdateNumber = commAnnouncement.ObjectID
                        };
                        // A deleted comment becomes a Delete action. Otherwise it is an Update
                        // when the comment ID already exists, and an Insert when it does not.
                        var commentAction = comment.Deleted ? CommentAction.Delete :
                            cltr.Entities.Comments.Contains(comment.CommentID) ? CommentAction.Update : CommentAction.Insert;
                        var c = cltr.UpdateComment(comment, commentAction);
                        break;
                    }

                case ExceptionBundleMessageData exceptionBundleMessage:
                    {
                        var bundle = new OptionsContext("Sentinel Exception", exceptionBundleMessage.ExceptionBundleJson);
                        // The CloudID is kept on the bundle, so later sync can compare against it.
                        bundle.Data["CloudID"] = exceptionBundleMessage.ObjectID;
                        cltr.ClearSymbol(bundle);
                        break;
                    }

                // Items are applied in this order: hosts, then routes, then sample sets, then
                // comments, then bundles. Routes refer to hosts and sample sets refer to routes,
                // so this order lets each item find what it needs within the same batch.
                case BatchUpdateMessage batchMessage:
                    {

                        if (batchMessage.HostUpdates != null)
                        {
                            foreach (var update in batchMessage.HostUpdates)
                                SentinelMessageDataHandler(cltr, update);
                        }

                        if (batchMessage.NewRoutes != null)
                        {
                            foreach (var update in batchMessage.NewRoutes)
                                SentinelMessageDataHandler(cltr, update);
                        }

                        if (batchMessage.NewSampleSets != null)
                        {
                            foreach (var update in batchMessage.NewSampleSets)
                                SentinelMessageDataHandler(cltr, update);
                        }

                        if (batchMessage.CommentUpdates != null)
                        {
                            foreach (var update in batchMessage.CommentUpdates)
                                SentinelMessageDataHandler(cltr, update);
                        }


                        if (batchMessage.ExceptionBundles != null)
                        {
                            foreach (var bundle in batchMessage.ExceptionBundles)
                                SentinelMessageDataHandler(cltr, bundle);
                        }

                        break;
                    }
                default:
                    throw new ArgumentException($"Unexpected message type: {msg.GetType()}");
            }
        }

        public async Task<bool> SendSentinelSupportTicketMessage(long sentinelID)
        {
            var mgtKeySubmit = new SentinelSupportTicketMessage()
            {
                SentinelID = sentinelID,
                MagnetoUniqueID = _magnetoClient.MagnetoUniqueID
            };
            return true;
        }

        /// <summary>
        /// Only the HTTP client is released here. The hub clients are closed through CloseClients.
        /// </summary>
        public void Dispose()
        {
            _httpClient?.Dispose();
        }
    }
}
