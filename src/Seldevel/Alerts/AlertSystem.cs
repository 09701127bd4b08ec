/*
 * Keeps alert configuration in memory: alert configs, condition and action configs, per-session
 * host bindings and address-mask bindings. It persists every change through the storage editor and
 * turns configs into running Alert objects when a collector reports hosts. The constructor loads
 * the collections and hooks the ping server's FindNode event; each collector handed over there
 * gets host and status handlers. Those handlers reach EnsureRunningAlertsForHost and
 * CreateAlertFromConfig, which build conditions and actions from the registered factories. Started
 * alerts report back through events that are written to the alert log or forwarded to clients. The
 * config collections and the running-alert list are shared state, guarded by one reader-writer
 * lock.
 */
using CoreLib;
using Jint;
using MetaUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Remoting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utils;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Settings.Server;

namespace Seldevel.Alerts
{
    /// <summary>
    /// Results and errors reach callers through the ClientAlertActionFired, ClientAlertActionTested
    /// and ContextException events as well as through return values.
    /// </summary>
    public class AlertSystem : RemotableService, IAlertSystem
    {
        /// <summary>
        /// In-memory copy of all configs and bindings. After the constructor assigns it, every
        /// access goes through the ReadConfigsLocked and ModifyConfigsLocked helpers, which hold
        /// locker.
        /// </summary>
        AlertConfigCollections __configCollections;
        /// <summary>
        /// Source of collectors by session ID. Also the event source whose FindNode event feeds new
        /// collectors to this class.
        /// </summary>
        NetworkEventArgs _pingServer;
        /// <summary>
        /// Persistence for configs, bindings and log entries. Each change is written here and
        /// mirrored into __configCollections.
        /// </summary>
        ReferenceEditor _storage;

        /// <summary>
        /// pingServer is dereferenced without a null check, so it must be non-null. The FindNode
        /// subscription comes after the collections are assigned, so handlers it triggers read
        /// loaded configs.
        /// </summary>
        public AlertSystem(ReferenceEditor storage, NetworkEventArgs pingServer, ILicenseService licenseService, IServerTransport transport)
            : base(transport, "", true)
        {
            LicenseService = licenseService;
            _storage = storage;
            // When there is no storage, or storage yields null, the system starts with empty
            // collections.
            __configCollections = _storage?.IncreaseTextFile() ?? new AlertConfigCollections();
            _pingServer = pingServer;
            pingServer.FindNode += PingServer_CollectorCreated;
        }

        /// <summary>
        /// Raised from Alert_ClientAlertActionFired when a started alert fires an action marked to
        /// run on the client.
        /// </summary>
        public event EditorResolver ClientAlertActionFired;
        /// <summary>
        /// Raised only by TestAlert, when the action under test is client-side.
        /// </summary>
        public event ClientAlertActionHandler ClientAlertActionTested;

        // get the count of alert configs
        public int GetAlertConfigCount()
        {
            return ReadConfigsLocked(config => config.AlertConfigs.Count);
        }

        /// <summary>
        /// Runs the callback while holding the write lock and releases it even if the callback
        /// throws. The lock uses the default ReaderWriterLockSlim policy, which does not allow
        /// recursion. A callback that calls any other lock helper therefore throws
        /// LockRecursionException.
        /// </summary>
        public void ModifyConfigsLocked(Action<AlertConfigCollections> modifyFunc)
        {
            locker.EnterWriteLock();
            try
            {
                modifyFunc(__configCollections);
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }
        /// <summary>
        /// Same as the public overload, but the callback also receives the running-alert list, so
        /// both can be changed under one write lock.
        /// </summary>
        private void ModifyConfigsLocked(Action<AlertConfigCollections, List<Alert>> modifyFunc)
        {
            locker.EnterWriteLock();
            try
            {
                modifyFunc(__configCollections, __runningAlerts);
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }
        /// <summary>
        /// Read-lock counterpart that exposes the running-alert list too. Several readers may run
        /// at once. A result should be materialized inside the callback, for example with ToList. A
        /// lazy query would be enumerated after the lock is released.
        /// </summary>
        private T ReadConfigsLocked<T>(Func<AlertConfigCollections, List<Alert>, T> readFunc = null)
        {
            locker.EnterReadLock();
            try
            {
                return readFunc(__configCollections, __runningAlerts);
            }
            finally
            {
                locker.ExitReadLock();
            }
        }
        /// <summary>
        /// Read lock over the config collections only. The same rules apply: no nested lock calls,
        /// and materialize results before returning.
        /// </summary>
        private T ReadConfigsLocked<T>(Func<AlertConfigCollections, T> readFunc)
        {
            locker.EnterReadLock();
            try
            {
                return readFunc(__configCollections);
            }
            finally
            {
                locker.ExitReadLock();
            }
        }
        /// <summary>
        /// Collects errors from starting alerts, from TestAlert and from each constructed action
        /// instance, so they can be passed up to the caller.
        /// </summary>
        public event Action<Exception> ContextException;

        public NetworkEventArgs PingServer
        {
            get
            {
                return _pingServer;
            }
        }
        /// <summary>
        /// Set once in the constructor. Free mode, as reported by GetCurrent, stops hosts from
        /// starting alerts.
        /// </summary>
        public ILicenseService LicenseService { get; private set; }

        public ReferenceEditor ConfigStorage
        {
            get
            {
                return _storage;
            }
        }

        /// <summary>
        /// Guards both __configCollections and __runningAlerts. It is non-recursive, see
        /// ModifyConfigsLocked.
        /// </summary>
        ReaderWriterLockSlim locker = new ReaderWriterLockSlim();
        /// <summary>
        /// Alerts that CreateAlertFromConfig started with start set to true. Entries are removed
        /// when an alert is stopped for an update, an unbinding or a deletion.
        /// </summary>
        List<Alert> __runningAlerts = new List<Alert>();

        /// <summary>
        /// Action factories keyed by action type ID. This class only reads the dictionary; entries
        /// are added through the AlertActions property. These dictionaries are not guarded by
        /// locker.
        /// </summary>
        Dictionary<string, AlertActionType> _alertActionFactories = new Dictionary<string, AlertActionType>();
        /// <summary>
        /// Condition factories keyed by condition type ID, filled by RegisterConditionFactory.
        /// </summary>
        Dictionary<string, AlertConditionType> _alertConditionFactories = new Dictionary<string, AlertConditionType>();

        public Dictionary<string, AlertActionType> AlertActions { get { return _alertActionFactories; } }
        public Dictionary<string, AlertConditionType> AlertConditions { get { return _alertConditionFactories; } }

        /// <summary>
        /// Throws InvalidOperationException when no condition type is registered. Dictionary does
        /// not promise an enumeration order, so "first" is whatever entry the dictionary yields
        /// first.
        /// </summary>
        public string DefaultAlertConditionType
        {
            get
            {
                return AlertConditions.First().Key;
            }
        }

        /// <summary>
        /// Read live on every access from the shared server settings, not cached here.
        /// </summary>
        public EmailSettings EmailSettings
        {
            get
            {
                return NetworkEventArgs.SettingStorage.GetServerSettings().EmailSettings;
            }
        }
        /// <summary>
        /// Computed anew on every access by ConditionStateTrigger.Triggers.
        /// </summary>
        public ConditionStateTrigger[] ConditionStateTriggers
        {
            get
            {
                return ConditionStateTrigger.Triggers();
            }
        }

        /// <summary>
        /// The stored constructor makes a fresh T on each call, so every alert gets its own
        /// condition instance. A repeated typeID makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public void RegisterConditionFactory<T>(string typeID, string Name) where T : AlertCondition, new()
        {
            _alertConditionFactories.Add(typeID, new AlertConditionType() { ID = typeID, Name = Name, Constructor = () => new T() });
        }

        /// <summary>
        /// Writes the edited values into the object returned by EmailSettings, then saves the
        /// result of a second GetServerSettings call. This only persists the edit when
        /// GetServerSettings returns the same settings instance both times.
        /// </summary>
        public void SaveEmailSettings(MetaSettings emailMetaSettings)
        {
            emailMetaSettings.Save(EmailSettings);
            NetworkEventArgs.SettingStorage.SaveServerSettings(NetworkEventArgs.SettingStorage.GetServerSettings());
        }
        /// <summary>
        /// Builds a throwaway EmailSettings, so the saved settings stay untouched, and sends one
        /// mail synchronously. Returns null on success and otherwise the innermost exception's
        /// message. Wait wraps failures in AggregateException; the loop unwraps chains such as
        /// AggregateException to SmtpException to SocketException down to the last inner exception,
        /// whose message is returned.
        /// </summary>
        public string TestEmailSettings(MetaSettings emailMetaSettings, string testRecipient)
        {
            var tempEmailSettings = new EmailSettings();
            emailMetaSettings.Save(tempEmailSettings);
            try
            {
                Task.Run(async () =>
                {
                    await SmtpUtil.SendEmail(tempEmailSettings, testRecipient, "Peldarex test email", "This is a peldarex test email.", null);
                }).Wait();
            }
            catch (Exception ex)
            {
                while (ex.InnerException != null)
                    ex = ex.InnerException;
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Called for each collector passed by the ping server's FindNode event. It wires the
        /// collector's status, single-host and host-list events to this class.
        /// </summary>
        private void PingServer_CollectorCreated(ViewInvoker collector)
        {
            collector.StatusChanged += Collector_StatusChanged;
            collector.SelectGroup += Collector_HostCreated;
            collector.Join += Collector_OnHostsLoaded;
        }

        /// <summary>
        /// Skipped entirely in free mode or when the host list is empty. The emptiness check and
        /// the copy both lock the hosts object, but alerts are started from the copy after that
        /// lock is released. Only explicit session/host bindings choose hosts here. A host matched
        /// only by an address-mask binding is not started on this path.
        /// </summary>
        private void Collector_OnHostsLoaded(ViewInvoker collector, Seldevel.Model.Hosts hosts)
        {
            if (LicenseService.GetCurrent().IsFreeMode())
            {
                return;
            }
            lock (hosts)
            {
                if (hosts.Count == 0)
                {
                    return;
                }
            }
            // Distinct host IDs for this collector's session, drawn from explicit session/host
            // bindings.
            IEnumerable<int> alertHostIdsWithAlerts = ReadConfigsLocked(c => c.SessionHostAlertBindings.Where(binding => binding.SessionID == collector.SessionID).Select(binding => binding.HostID).Distinct());
            List<ReferenceContext> hostsCopy = new List<ReferenceContext>();
            lock (hosts)
            {
                hostsCopy.AddRange(hosts.GetHostsCopy());
            }
            foreach (var host in hostsCopy.Where(x => alertHostIdsWithAlerts.Contains(x.HostID) && ComponentFactoryBitmapScope.UpdateOutline(x.IPAddress)))
            {
                EnsureRunningAlertsForHost(collector, host);
            }
        }

        /// <summary>
        /// Unlike the host-list path, this does not pre-filter by bindings.
        /// EnsureRunningAlertsForHost decides which alerts apply.
        /// </summary>
        private void Collector_HostCreated(ViewInvoker collector, ReferenceContext host)
        {
            if (ComponentFactoryBitmapScope.UpdateOutline(host.IPAddress))
            {
                if (!LicenseService.GetCurrent().IsFreeMode())
                {
                    EnsureRunningAlertsForHost(collector, host);
                }
            }
        }
        /// <summary>
        /// Inside one read lock it finds alert IDs bound to this collector session and host that
        /// have no running instance for the same session and host ID. Each ID is then created and
        /// started outside the lock. CreateAlertFromConfig takes locks itself, and the lock is not
        /// recursive.
        /// </summary>
        private void EnsureRunningAlertsForHost(ViewInvoker collector, ReferenceContext host)
        {
            var relevantAlertIDs = ReadConfigsLocked((c, runningAlerts) =>
            {
                var matchedBindings = c.SessionHostAlertBindings
                    .Where(binding => !runningAlerts.Any(alert => alert.AlertID == binding.AlertID && ((alert.Collector.SessionID == collector.SessionID && alert.Host.HostID == host.HostID))))
                    .Where(binding => binding.SessionID == collector.SessionID && binding.HostID == host.HostID)
                    .Select(binding => binding.AlertID)
                    .ToList();
                // Address-mask bindings apply only when the collector has no target
                // host, or when this host is that one. For any other host only explicit
                // session/host bindings count.
                if (collector.TargetHost == null || host.HostID == collector.TargetHost.HostID)
                {
                    // Mask bindings add alerts whose IPMask.AllocateSolution accepts the host's
                    // address. The same not-already-running filter is applied.
                    matchedBindings = matchedBindings.Concat(c.HostMaskAlertBindings.Where(binding => !runningAlerts.Any(alert => alert.AlertID == binding.AlertID && ((alert.Collector.SessionID == collector.SessionID && alert.Host.HostID == host.HostID))))
                        .Where(binding => binding.IPMask.AllocateSolution(host.IPAddress)).Select(binding => binding.AlertID)).ToList();
                }
                return matchedBindings;
            });

            foreach (int alertID in relevantAlertIDs)
            {
                // Each alert is started in its own try block, so one failing alert does not keep
                // the rest from starting. That includes the AlertException thrown for a config
                // that no longer exists.
                try
                {
                    var alert = CreateAlertFromConfig(alertID, collector, host, true);
                    // start this alert
                }
                catch (Exception ex)
                {
                    // The name is null when the alert config is gone. The message then shows empty
                    // quotes.
                    var alertName = ReadConfigsLocked((c, alerts) => { var ac = c.AlertConfigs.FirstOrDefault(ac2 => ac2.ID == alertID); return ac == null ? null : ac.Name; });
                    var alertEx = new AlertException($"There was an error while trying to start alert '{alertName}': {ex.Message}", ex);
                    ContextException?.Invoke(alertEx);
                }
            }
        }
        /// <summary>
        /// Returns the object unchanged when its runtime type is exactly T. Otherwise it
        /// round-trips through JSON with ExpandoObjectConverter to map a dynamic object onto T. A
        /// subclass of T is round-tripped too. A null argument throws NullReferenceException at
        /// GetType.
        /// </summary>
        private T ConvertExpando<T>(object expando)
        {
            if (expando.GetType() == typeof(T))
                return (T)expando;
            var expandoObjConverter = new ExpandoObjectConverter();

            var serialized = JsonConvert.SerializeObject(expando, expandoObjConverter);

            return JsonConvert.DeserializeObject<T>(serialized, new ExpandoObjectConverter());
        }

        /// <summary>
        /// A client-side action is not run on the server. The ClientAlertActionTested event carries
        /// the serialized action, and an empty string is returned. A server-side action is tested
        /// against the collector and host named by the target, and the action's own result text is
        /// returned. Any exception goes to ContextException, and an empty string is returned.
        /// </summary>
        public string TestAlert(AlertAction alertAction, Alert alert, object testTargetRaw)
        {
            try
            {
                var testTarget = ConvertExpando<AlertTarget>(testTargetRaw);
                var hostID = testTarget.HostID;
                if (alertAction.ClientSide)
                {
                    // fire an event over on the client if this is a client side action
                    ClientAlertActionFiredArgs args = new ClientAlertActionFiredArgs()
                    {
                        AlertID = alert.AlertID,
                        AlertName = alert.Name,
                        HostID = hostID,
                        SessionID = testTarget.SessionID,
                        AlertActionID = alertAction.ConfigID,
                        AlertActionType = alertAction.ActionType,
                        SerializedAlertAction = alertAction.Serialize()
                    };
                    ClientAlertActionTested?.Invoke(args);
                    return string.Empty;
                }
                else
                {
                    var collector = _pingServer.CopyDatabase(testTarget.SessionID);
                    var host = collector.GetHost(hostID);
                    // perform the alert action
                    return alertAction.TestAlert(alert, collector, host);
                }
            }
            catch (Exception ex)
            {
                ContextException(ex);
                return string.Empty;
            }
        }
        /// <summary>
        /// Lets other components raise errors through the same ContextException channel.
        /// </summary>
        public void TriggerContextException(Exception ex)
        {
            ContextException.Invoke(ex);
        }

        /// <summary>
        /// Looks up the factory by config.ActionType, creates an instance and applies the string
        /// form of ConfigData to it through DeserializeInto. Only then does it call Init, so Init
        /// sees the configured values. The instance's ContextException is forwarded to this
        /// system's event. An unregistered type throws AlertException.
        /// </summary>
        public AlertAction ConstructAlertAction(Alert alert, AlertActionConfig config, ViewInvoker collector, ReferenceContext host)
        {
            AlertActionType alertActionFactory;
            if (_alertActionFactories.TryGetValue(config.ActionType, out alertActionFactory))
            {
                AlertAction action = alertActionFactory.Constructor();
                config.ConfigData.ToString().DeserializeInto(action);
                action.Init(PingServer, LicenseService, this, alert, config, collector, host);
                
                // throw this exception up the wire
                action.ContextException += (ex) =>
                {
                    ContextException.Invoke(ex);
                };
                return action;
            }

            throw new AlertException($"The action type '{config.ActionType}' is not currently registered on this server");
        }

        /// <summary>
        /// Same flow for conditions. Each condition gets its own Jint Engine, so script state is
        /// never shared between conditions. An unregistered type throws AlertException.
        /// </summary>
        public AlertCondition ConstructAlertCondition(Alert alert, AlertConditionConfig config, ViewInvoker collector, ReferenceContext host)
        {
            AlertConditionType alertConditionFactory;
            if (_alertConditionFactories.TryGetValue(config.ConditionType, out alertConditionFactory))
            {
                AlertCondition condition = alertConditionFactory.Constructor();
                Engine engine = new Engine();
                config.ConfigData.ToString().DeserializeInto(condition);
                condition.Init(alert, config, collector, host, PingServer, engine);

                return condition;
            }

            throw new AlertException($"The condition type '{config.ConditionType}' is not currently registered on this server");
        }

        /// <summary>
        /// Builds an Alert from a stored config and optionally starts it. When the config is
        /// missing, a background task removes, first from storage and then from memory, this
        /// collector and host's binding and the first mask binding for the alert. The
        /// AlertException is thrown at once without waiting for that task. With null collector and
        /// host, as from GetAlertByID, only bindings whose session ID is null can match.
        /// </summary>
        private Alert CreateAlertFromConfig(int alertID, ViewInvoker collector, ReferenceContext host, bool start)
        {
            var alertConfig = ReadConfigsLocked(config => config.AlertConfigs.SingleOrDefault(c => c.ID == alertID));
            if (alertConfig == null)
            {
                Task.Run(() =>
                {
                    var binding = ReadConfigsLocked(c => c.SessionHostAlertBindings.FirstOrDefault(b => b.AlertID == alertID && b.SessionID == collector?.SessionID && b.HostID == host?.HostID));
                    if (binding != null)
                    {
                        _storage.RemoveSessionHostAlertBinding(binding.ID.ToString());
                        ModifyConfigsLocked(c => {
                        var removed = c.SessionHostAlertBindings.Remove(binding);
                        });
                    }
                    var mask = ReadConfigsLocked(c => c.HostMaskAlertBindings.FirstOrDefault(x => x.AlertID == alertID));
                    if (mask != null)
                    {
                        _storage.EnableDirectory(mask.AlertID.ToString());
                        ModifyConfigsLocked(c => {
                        var removed = c.HostMaskAlertBindings.Remove(mask);
                        });
                    }
                });
                throw new AlertException($"Deleting alert {alertID} on {host?.FullDisplayName}");
            }

            // Single throws InvalidOperationException when no condition config has the alert's
            // ConditionID. For example, ConditionID 12 with no config 12 fails here before any
            // action is built. The condition is constructed with a null alert.
            AlertCondition condition = this.ReadConfigsLocked(config => config.ConditionConfigs.Where(c => c.ID == alertConfig.ConditionID).Take(1).ToList()).Select(c => ConstructAlertCondition(null, c, collector, host)).Single();
            // True only while FinishAlert runs, so alerts created for a just-finished alert start
            // with their condition in the Passed state.
            if (_addingNewAlertFlag)
                condition.CurrentConditionState = AlertEvaluationState.Passed;

            // Action IDs with no matching config are skipped without error. The order follows
            // ActionsConfigs, not ActionIDs. For example, ActionIDs [9, 4] yields the action for 4
            // first if config 4 is stored before config 9.
            var actions = this.ReadConfigsLocked(config => config.ActionsConfigs.Where(c => alertConfig.ActionIDs.Contains(c.ID)).ToList()).Select(a => ConstructAlertAction(null, a, collector, host)).ToList();
            var alert = new Alert(this, alertConfig, collector, host, condition, actions);
            try
            {
                // Handlers are attached before Start, so events fired during Start are seen. The
                // alert joins the running list only after Start returns without throwing.
                if (start)
                {
                    alert.ClientAlertActionFired += Alert_ClientAlertActionFired;
                    alert.AlertActionFired += Alert_AlertActionFired;
                    alert.AlertLogEventAction += Alert_LogEventAction;
                    alert.Start();
                    ModifyConfigsLocked((c, runningAlerts) => runningAlerts.Add(alert));
                }
                return alert;
            }
            catch (Exception ex)
            {
                // A start failure with a known collector and host is reported through
                // collector.ReportException. When that returns true, the failure is swallowed and
                // the alert is returned without being in the running list. Otherwise, and whenever
                // collector or host is null, the exception is rethrown with its stack intact.
                if (host != null && collector != null)
                {
                    if (collector.ReportException($"There was an exception starting alert {alert.Name} on {host.FullDisplayName}: {ex.Message}"))
                    { }

                    else
                        throw;
                }
                else
                    throw;
            }
            return alert;
        }

        /// <summary>
        /// Log entry for a message an action reports. The state is read from the condition's
        /// current state: Failed maps to FailChanged, and anything else maps to PassChanged, always
        /// as a changed state. The timestamp is in UTC.
        /// </summary>
        private void Alert_LogEventAction(Alert alert, AlertAction action, string message)
        {
            ConditionTriggeredState conditionDidChangeToState;
            if (alert.Condition.CurrentConditionState == AlertEvaluationState.Failed)
                conditionDidChangeToState = ConditionTriggeredState.FailChanged;
            else
                conditionDidChangeToState = ConditionTriggeredState.PassChanged;
            AlertLogEntry ale = new AlertLogEntry()
            {
                AlertID = alert.AlertID,
                AlertActionID = action.ConfigID,
                AlertActionType = action.ActionType,
                AlertConditionID = alert.Condition.ConfigID,
                SessionID = alert.Collector.SessionID,
                HostID = alert.Host.HostID,
                Timestamp = DateTime.UtcNow,
                ConditionState = conditionDidChangeToState,
                ActionDesc = message
            };

            _storage.InsertToolbar(ale, 1000);
        }

        /// <summary>
        /// Maps the state and changed flag onto one of four log states. For example, Failed with
        /// conditionDidChange false becomes FailUnchanged, and Passed with true becomes
        /// PassChanged. The description comes from the action's LastPerformResultDescription.
        /// </summary>
        private void Alert_AlertActionFired(Alert alert, AlertAction action, AlertCondition condition, AlertEvaluationState state, bool conditionDidChange, ITraceEventArgs traceEventArgs)
        {
            ConditionTriggeredState conditionDidChangeToState;
            if (state == AlertEvaluationState.Failed)
                conditionDidChangeToState = conditionDidChange ? ConditionTriggeredState.FailChanged : ConditionTriggeredState.FailUnchanged;
            else
                conditionDidChangeToState = conditionDidChange ? ConditionTriggeredState.PassChanged : ConditionTriggeredState.PassUnchanged;
            var ale = new AlertLogEntry()
            {
                AlertID = alert.AlertID,
                AlertActionID = action.ConfigID,
                AlertActionType = action.ActionType,
                AlertConditionID = condition.ConfigID,
                SessionID = alert.Collector.SessionID,
                HostID = alert.Host.HostID,
                Timestamp = DateTime.UtcNow,
                ConditionState = conditionDidChangeToState,
                ActionDesc = action.LastPerformResultDescription
            };

            _storage.InsertToolbar(ale, 1000);
        }

        /// <summary>
        /// Forwards a client-side action to subscribers with the action serialized.
        /// ConditionStatePassed is true only for the Passed state.
        /// </summary>
        private void Alert_ClientAlertActionFired(Alert alert, AlertAction action, AlertCondition condition, AlertEvaluationState state, bool conditionChanged, ITraceEventArgs traceEventArgs)
        {
            var args = new ClientAlertActionFiredArgs()
            {
                AlertID = alert.AlertID,
                AlertName = alert.Name,
                HostID = alert.Host.HostID,
                SessionID = alert.Collector.SessionID,
                AlertActionID = action.ConfigID,
                AlertActionType = action.ActionType,
                SerializedAlertAction = action.Serialize(),
                ConditionStatePassed = state == AlertEvaluationState.Passed,
                ConditionStateChanged = conditionChanged,
                TraceEventArgs = traceEventArgs
            };
            ClientAlertActionFired?.Invoke(args);
        }

        /// <summary>
        /// When a collector closes, it is looked up by ID and its StatusChanged and SelectGroup
        /// handlers are detached. Nothing happens when the lookup returns null.
        /// </summary>
        private void Collector_StatusChanged(Seldevel.Controller.ICollectorStatusEventArgs status)
        {
            if (status.NewStatus == Seldevel.Controller.CollectorStatus.Closed)
            {
                var collector = _pingServer.AttachConnection(status.CollectorID);
                if (collector != null)
                {
                    collector.StatusChanged -= Collector_StatusChanged;
                    collector.SelectGroup -= Collector_HostCreated;
                }
            }
        }

        /// <summary>
        /// Persists the bundle, then upserts it in memory. Each running instance of the alert is
        /// then stopped, removed and rebuilt from the new config on the same collector and host, so
        /// the change reaches every host at once. Each step takes its own lock, because Stop and
        /// CreateAlertFromConfig take locks themselves.
        /// </summary>
        private void UpsertAlertComponentConfigBundle(AlertComponentConfigBundle configBundle)
        {
            // save each component
            _storage.NavigateCondition(configBundle);

            ModifyConfigsLocked(c => c.UpsertComponentConfigBundle(configBundle));
            var runningAlerts = ReadConfigsLocked((c, running) => running.Where(a => a.AlertID == configBundle.AlertConfig.ID).ToList());

            // re-create the alert to update it
            runningAlerts.ForEach(a => {
                a.Stop();
                ModifyConfigsLocked((c, running) => running.Remove(a));
                var newAlert = CreateAlertFromConfig(a.AlertID, a.Collector, a.Host, true);
            });
        }
        /// <summary>
        /// Replaces the alert's condition with a fresh instance of the named type. Null or empty
        /// text and unregistered types both throw ArgumentException.
        /// </summary>
        public void SetCondition(Alert alert, string conditionType)
        {
            if (string.IsNullOrEmpty(conditionType))
            {
                throw new ArgumentException("No condition type specified when trying to register a condition.");
            }
            AlertConditionType conditionFactory;
            if (!_alertConditionFactories.TryGetValue(conditionType, out conditionFactory))
            {
                throw new ArgumentException($"Cannot create condition of type {conditionType}.");
            }
            alert.Condition = conditionFactory.Constructor();
            alert.Condition.ConditionType = conditionType;
        }

        /// <summary>
        /// Builds an unsaved alert with one condition and one action. The condition type is checked
        /// first, so a bad condition type is reported even when the action type is bad too. Unlike
        /// ConstructAlertAction, no config data is applied and Init is not called.
        /// </summary>
        public Alert CreateNewAlert(string actionType, string conditionType)
        {
            var alert = new Alert(this);
            SetCondition(alert, conditionType);
            AlertActionType actionFactory;
            if (!_alertActionFactories.TryGetValue(actionType, out actionFactory))
            {
                var actionTypesJoined = string.Join(", ", _alertActionFactories.Keys);
                throw new ArgumentException($"Cannot create action of type {actionType}. Must be one of the following: {actionTypesJoined}");
            }
            var action = actionFactory.Constructor();
            action.ActionType = actionType;
            action.Alert = alert;
            action.ContextException += (ex) =>
            {
                ContextException(ex);
            };
            alert.Actions.Add(action);
            alert.alertSystem = this;
            return alert;
        }
        /// <summary>
        /// Returns the collector for a session as given by the ping server.
        /// </summary>
        public ViewInvoker GetCollectorBySessionID(string sessionID)
        {
            return _pingServer.IncreaseCommand(sessionID);
        }

        /// <summary>
        /// Bind individual hosts (or other host-like-objects to alerts)
        /// </summary>
        /// <param name="alertID"></param>
        /// <param name="rawTargets"></param>
        public void AddHostsToAlert(int alertID, object rawTargets)
        {
            // For each target not yet bound to this alert, the binding is written to storage, then
            // added in memory. Alerts are then started when the session's collector and the host
            // exist now. Otherwise the binding waits for the collector's host events. The bindings
            // snapshot is taken once, before the loop.
            IEnumerable<AlertTarget> targets = ((IEnumerable)rawTargets).Cast<object>().Select(x => ConvertExpando<AlertTarget>(x));
            // figure out which targets are new and which are not currently bound to alerts
            var hostBindingsCopy = ReadConfigsLocked(c => c.SessionHostAlertBindings.ToList());
            // use hostIDs to figure out which of the targets are new
            foreach (var target in targets.Where(x => !hostBindingsCopy.Any(y => y.SessionID == x.SessionID && y.HostID == x.HostID && y.AlertID == alertID)))
            {
                // AllocateSolution runs before the binding is kept in memory, so storage handles
                // the binding first.
                var binding = new SessionHostAlertBinding() { AlertID = alertID, SessionID = target.SessionID, HostID = target.HostID };
                _storage.AllocateSolution(binding);
                ModifyConfigsLocked(c => c.SessionHostAlertBindings.Add(binding));
                var collector = _pingServer.IncreaseCommand(target.SessionID);
                var host = collector?.GetHost(target.HostID);
                if (host != null)
                {
                    EnsureRunningAlertsForHost(collector, host);
                }
            }
        }

        /// <summary>
        /// Single-target form of AddHostsToAlert. It does nothing when the same alert, session and
        /// host binding already exists.
        /// </summary>
        public void AddHostToAlert(int alertID, string sessionID, int hostID)
        {
            var binding = ReadConfigsLocked(c => c.SessionHostAlertBindings.FirstOrDefault(b => b.AlertID == alertID && b.SessionID == sessionID && b.HostID == hostID));
            if (binding == null)
            {
                binding = new SessionHostAlertBinding() { AlertID = alertID, SessionID = sessionID, HostID = hostID };
                _storage.AllocateSolution(binding);
                ModifyConfigsLocked(c => c.SessionHostAlertBindings.Add(binding));
                var collector = _pingServer.IncreaseCommand(sessionID);
                var host = collector?.GetHost(hostID);
                if (host != null)
                {
                    EnsureRunningAlertsForHost(collector, host);
                }
            }
        }

        /// <summary>
        /// For each of this alert's bindings matching a target, the binding is removed from storage
        /// and memory. When the host can still be found, running instances of the alert on that
        /// host are stopped and dropped from the running list.
        /// </summary>
        public void RemoveHostsFromAlert(int alertID, object rawTargets)
        {
            IEnumerable<AlertTarget> targets = ((IEnumerable)rawTargets).Cast<object>().Select(x => ConvertExpando<AlertTarget>(x));
            foreach (var binding in ReadConfigsLocked(c => c.SessionHostAlertBindings.Where(x => alertID == x.AlertID && targets.Any(y => y.SessionID == x.SessionID && y.HostID == x.HostID)).ToList()))
            {
                _storage.RemoveSessionHostAlertBinding(binding.ID.ToString());
                ModifyConfigsLocked(c => c.SessionHostAlertBindings.Remove(binding));
                var host = GetHostByID(binding.SessionID, binding.HostID);
                if (host != null)
                {
                    var restartAlertsIDs = ReadConfigsLocked((c, running) => running.Where(a => a.Host == host && a.AlertID == alertID).ToList());
                    foreach (var alert in restartAlertsIDs)
                    {
                        alert.Stop();
                        ModifyConfigsLocked((c, runningAlerts) => runningAlerts.Remove(alert));
                    }
                }
            }
        }

        /// <summary>
        /// Single-target form of RemoveHostsFromAlert. It does nothing when no such binding exists.
        /// </summary>
        public void RemoveHostFromAlert(int alertID, string sessionID, int hostID)
        {
            var binding = ReadConfigsLocked(c => c.SessionHostAlertBindings.FirstOrDefault(b => b.AlertID == alertID && b.SessionID == sessionID && b.HostID == hostID));
            if (binding != null)
            {
                _storage.RemoveSessionHostAlertBinding(binding.ID.ToString());
                ModifyConfigsLocked(c => c.SessionHostAlertBindings.Remove(binding));
                var host = GetHostByID(binding.SessionID, binding.HostID);
                if (host != null)
                {
                    var restartAlertsIDs = ReadConfigsLocked((c, running) => running.Where(a => a.Host == host && a.AlertID == alertID).ToList());
                    foreach (var alert in restartAlertsIDs)
                    {
                        alert.Stop();
                        ModifyConfigsLocked((c, runningAlerts) => runningAlerts.Remove(alert));
                    }
                }
            }
        }

        /// <summary>
        /// Set only for the duration of FinishAlert and read by CreateAlertFromConfig.
        /// </summary>
        bool _addingNewAlertFlag = false;

        /// <summary>
        /// The order matters. Saving the bundle produces the alert config ID, the ID is copied back
        /// to the alert, and only then are targets bound, since bindings need that ID. Any
        /// instances started meanwhile see the flag and begin as Passed.
        /// </summary>
        public void FinishAlert(Alert alert, object rawTargets)
        {
            _addingNewAlertFlag = true;

            // save the alert config and create an alert config ID
            var configBundle = alert.GetComponentConfigBundle();
            UpsertAlertComponentConfigBundle(configBundle);

            // resave ID
            alert.AlertID = configBundle.AlertConfig.ID;

            // save the targets into bindings
            if (rawTargets != null)
            {
                // Any only converts the first element, so an empty target list skips binding.
                var targets = ((IEnumerable)rawTargets).Cast<object>().Select(o => ConvertExpando<AlertTarget>(o));

                if (targets.Any())
                {
                    AddHostsToAlert(configBundle.AlertConfig.ID, rawTargets);
                }
            }

            _addingNewAlertFlag = false;
        }

        /// <summary>
        /// Each bundle gets the full save-and-restart treatment of
        /// UpsertAlertComponentConfigBundle, one after another.
        /// </summary>
        public void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles)
        {
            foreach (var configBundle in configBundles)
            {
                UpsertAlertComponentConfigBundle(configBundle);
            }
        }

        /// <summary>
        /// Returns null when the session has no collector. Otherwise the result of the collector's
        /// GetHost.
        /// </summary>
        public Seldevel.Model.IHost GetHostByID(string sessionID, int hostID)
        {
            var collector = _pingServer.IncreaseCommand(sessionID);
            if (collector == null)
                return null;
            return collector.GetHost(hostID);
        }
        /// <summary>
        /// Returns null when no action config has this ID.
        /// </summary>
        public AlertActionConfig GetActionConfigByID(int configID)
        {
            return ReadConfigsLocked(config =>
            {
                var action = config.ActionsConfigs.FirstOrDefault(c => c.ID == configID);

                return action;
            });
        }
        /// <summary>
        /// Builds a detached, unstarted alert with no collector or host. A missing config throws
        /// AlertException after queuing the stale-binding cleanup.
        /// </summary>
        public Alert GetAlertByID(int id)
        {
            return CreateAlertFromConfig(id, null, null, false);
        }
        /// <summary>
        /// For each alert config that lists the action, running instances drop their matching
        /// action objects without a restart. The ID is removed from the config and the config is
        /// persisted again. Last, the action config is removed from memory and from storage.
        /// </summary>
        public void DeleteAction(int actionID)
        {
            // get all alert configs that have this actionID
            foreach (var config in ReadConfigsLocked(c => c.AlertConfigs.Where(a => a.ActionIDs.Contains(actionID)).ToList()))
            {
                // walk over running alerts and remove actions matching the actionID
                foreach(var runningConfig in ReadConfigsLocked((c, running) => running.Where(a => a.AlertID == config.ID).ToList()))
                {
                    var removed = runningConfig.Actions.RemoveAll(a => a.ConfigID == actionID);
                }

                // remove it the alert config's actions
                var alertConfigRemoved = config.ActionIDs.Remove(actionID);

                _storage.RegisterPackage(config);
            }

            // remove actionConfig
            ModifyConfigsLocked(c => {
            var removed = c.ActionsConfigs.RemoveAll(a => a.ID == actionID);
            });
            // remove from storage
            _storage.RegisterTextFile(actionID.ToString());
        }
        /// <summary>
        /// Stops and drops running instances, then removes the config from memory and storage. The
        /// first mask binding for the ID is removed even when no config was found. Session/host
        /// bindings are left here; CreateAlertFromConfig's missing-config path removes them when
        /// such a host is next started.
        /// </summary>
        public void DeleteAlertByID(int id)
        {
            var config = ReadConfigsLocked(c => c.AlertConfigs.FirstOrDefault(a => a.ID == id));
            if (config != null)
            {
                foreach (var runningConfig in ReadConfigsLocked((c, running) => running.Where(a => a.AlertID == id).ToList()))
                {
                    runningConfig.Stop();
                    ModifyConfigsLocked((c, running) => running.Remove(runningConfig));
                }

                // remove alertConfig
                ModifyConfigsLocked(c => {
                var removed = c.AlertConfigs.Remove(config);
                });
                _storage.PrintAddin(id.ToString());
            }
            var maskConfig = ReadConfigsLocked(c => c.HostMaskAlertBindings.FirstOrDefault(x => x.AlertID == id));
            if (maskConfig != null)
            {
                ModifyConfigsLocked(c => {
                var removed = c.HostMaskAlertBindings.Remove(maskConfig);
                });
                _storage.EnableDirectory(maskConfig.AlertID.ToString());
            }
        }
        /// <summary>
        /// True only when the session's collector has a target host with this ID.
        /// </summary>
        public bool IsTargetHost(string sessionID, int hostID)
        {
            // Null when the session has no collector or the collector has no target host.
            var hostsCopy = GetCollectorBySessionID(sessionID)?.TargetHost;
            if (hostsCopy == null)
                return false;
            return hostsCopy.HostID == hostID;
        }
        /// <summary>
        /// Counts, per alert config, how many of the given targets currently run an instance of it.
        /// The counts come from running alerts, not bindings. For example, if targets A and B both
        /// run alert 5 and A also runs alert 7, config 5 gets Targets 2 and config 7 gets Targets
        /// 1. A running alert whose config is gone has its binding for that target removed.
        /// </summary>
        public IEnumerable<AlertConfigWithTargetInfo> GetAlertsForTargets(object rawTargets)
        {
            var targets = ((IEnumerable)rawTargets).Cast<object>().Select(o => ConvertExpando<AlertTarget>(o));

            Dictionary<AlertConfig, AlertConfigWithTargetInfo> results = new Dictionary<AlertConfig, AlertConfigWithTargetInfo>();
            var runningAlertsCopy = ReadConfigsLocked((c, running) => running.ToList());
            foreach (var target in targets)
            {
                var badBindings = new List<int>();
                var host = GetHostByID(target.SessionID, target.HostID);
                // reverse logic here, we can't get this info from the host, we need this from the bindings.
                foreach (var binding in runningAlertsCopy.Where(x => x.Collector.SessionID == target.SessionID && x.Host.HostID == target.HostID))
                { 
                    // Looked up under a separate read lock for each running alert.
                    AlertConfig config = ReadConfigsLocked(c => c.AlertConfigs.FirstOrDefault(a => a.ID == binding.AlertID));
                    if (config == null)
                    {
                        badBindings.Add(binding.AlertID);
                    }
                    else if (results.ContainsKey(config))
                    {
                        results[config].Targets++;
                    }
                    else
                    {
                        var info = new AlertConfigWithTargetInfo() { Config = config, Targets = 1 };
                        results.Add(config, info);
                    }
                }
                // delete alerts bindings with alert configs that no longer exist
                foreach(var badBinding in badBindings)
                {
                    this.RemoveHostFromAlert(badBinding, target.SessionID, target.HostID);
                }
            }
            return results.Select(x => x.Value).ToList();
        }
        /// <summary>
        /// Lists every alert config. Targets counts the selected hosts that have an explicit
        /// binding to it; masks are attached but not counted. For example, three selected hosts of
        /// which two are bound give Targets 2.
        /// </summary>
        public IEnumerable<AlertConfigWithTargetInfo> GetAlertConfigsWithTargetInfo(object rawTargets)
        {
            IEnumerable<AlertTarget> selectedHosts = ((IEnumerable)rawTargets).Cast<object>().Select(x => ConvertExpando<AlertTarget>(x));
            List<AlertConfigWithTargetInfo> results = new List<AlertConfigWithTargetInfo>();
            foreach (var config in ReadConfigsLocked(c => c.AlertConfigs.ToList()))
            {
                var bindings = ReadConfigsLocked(c => c.SessionHostAlertBindings.Where(x => x.AlertID == config.ID).ToList());
                var masks = ReadConfigsLocked(c => c.HostMaskAlertBindings.Where(x => x.AlertID == config.ID).ToList());
                AlertConfigWithTargetInfo info = new AlertConfigWithTargetInfo()
                { Config = config, Targets = selectedHosts.Count(x => bindings.Any(y => y.SessionID == x.SessionID && y.HostID == x.HostID)) };
                if (masks.Any())
                {
                    foreach (var mask in masks)
                    {
                        info.Masks.Add(mask);
                    }
                }
                results.Add(info);
            }
            return results;
        }

        /// <summary>
        /// Returns an empty string when no mask binding has this ID or its IPMask is null.
        /// </summary>
        public string GetMaskFromMaskId(int maskId)
        {
            var mask = ReadConfigsLocked(c => c.HostMaskAlertBindings.FirstOrDefault(x => x.ID == maskId));
            return mask?.IPMask?.ToString() ?? "";
        }

        /// <summary>
        /// Binds the alert to every host inside the mask, replacing the binding maskID when it
        /// exists. Returns null on success and the reason when the mask text cannot be read.
        /// </summary>
        public string AddMaskToAlert(int alertID, int maskID, string mask)
        {
            // Only FormatException is turned into a returned message; other parse errors
            // propagate.
            IPMask ipMask;
            try
            {
                ipMask = BuilderSiteBitmapScope.RegisterTextFile(mask);
            }
            catch (FormatException ex)
            {
                return ex.Message;
            }
            var binding = new HostMaskAlertBinding() { ID = maskID, AlertID = alertID, IPMask = ipMask };
            // The binding is persisted first, so a new one has its ID before it is kept in memory.
            _storage.UpdateOutline(binding);
            ModifyConfigsLocked(c =>
            {
                // Removing by ID before adding turns a save with an existing ID into a replacement
                // instead of a duplicate.
                c.HostMaskAlertBindings.RemoveAll(b => b.ID == binding.ID);
                c.HostMaskAlertBindings.Add(binding);
            });
            return null;
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unregistered ID.
        /// </summary>
        public string GetAlertActionName(string alertActionTypeID)
        {
            return AlertActions[alertActionTypeID].Name;
        }
        /// <summary>
        /// Materialized, so callers get a snapshot rather than a live query over storage.
        /// </summary>
        public IEnumerable<AlertLogEntry> GetAlertLogEntries()
        {
            return _storage.BatchBuildServer().ToList();
        }

        /// <summary>
        /// Only explicit session/host bindings are included; address-mask bindings are not.
        /// </summary>
        public IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID)
        {
            return ReadConfigsLocked(c => c.SessionHostAlertBindings.Where(x => x.SessionID == sessionID).ToList()).Select(x => new SessionAlertConfig() { AlertID = x.AlertID, HostID = x.HostID }).ToList();
        }

        /// <summary>
        /// Returns an already-completed task over a snapshot list of the registered condition
        /// types.
        /// </summary>
        public Task<IEnumerable<AlertConditionType>> GetRegisteredConditionsAsync()
        {
            return Task.FromResult(AlertConditions.Values.ToList().AsEnumerable());
        }
    }
}
