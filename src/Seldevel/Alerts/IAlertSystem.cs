/*
 * Contracts for the alert system and the data it hands to clients. IAlertSystem covers settings,
 * two action events, the alert log, session bindings and saving config bundles. RemoteAlertSystem
 * implements it by forwarding calls to a remote end. The data interfaces are read-only except
 * where noted.
 */
using Remoting;
using CoreLib;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings.Server;
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace Seldevel.Alerts
{
    public interface IClientAlertActionEventArgs
    {
        int AlertID { get; }
        string AlertName { get; }
        int HostID { get; }
        string SessionID { get; }
        int AlertActionID { get; }
        string AlertActionType { get; }
        /// <summary>
        /// SerializedAlertAction, HistoryData and AgentName are settable even through this
        /// interface, so holders of the interface can fill them in after creation.
        /// </summary>
        string SerializedAlertAction { get; set; }
        bool ConditionStatePassed { get; }
        bool ConditionStateChanged { get; }
        ITraceEventArgs TraceEventArgs { get; }
        string HistoryData { get; set; }
        string AgentName { get; set; }
    }

    public interface ISessionAlertConfig
    {
        int AlertID { get; }
        int HostID { get; }
    }

    public interface IAlertLogEntry
    {
        int ID { get; }
        int AlertID { get; }
        int AlertActionID { get; }
        string AlertActionType { get; }
        int AlertConditionID { get; }
        string SessionID { get; }
        int HostID { get; }
        DateTime Timestamp { get; }
        ConditionTriggeredState ConditionState { get; }
        string ActionDesc { get; }
    }

    public interface IAlertSystem
    {
        EmailSettings EmailSettings { get; }
        ConditionStateTrigger[] ConditionStateTriggers { get; }

        event EditorResolver ClientAlertActionFired;
        event ClientAlertActionHandler ClientAlertActionTested;

        string GetAlertActionName(string alertActionTypeID);

        IEnumerable<AlertLogEntry> GetAlertLogEntries();

        IEnumerable<ISessionAlertConfig> GetAllAlertConfigsForSession(string sessionID);
        void AddHostToAlert(int alertID, string sessionID, int hostID);
        /// <summary>
        /// RemoteAlertSystem returns whatever string the remote call yields.
        /// </summary>
        string AddMaskToAlert(int alertID, int maskID, string mask);
        /// <summary>
        /// Takes several bundles at once; AlertConfigCollections.UpsertComponentConfigBundle merges
        /// one bundle at a time.
        /// </summary>
        void SaveAlertConfigs(IEnumerable<AlertComponentConfigBundle> configBundles);

        int GetAlertConfigCount();

    }
}
