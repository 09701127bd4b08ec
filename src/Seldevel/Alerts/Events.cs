/*
 * Data carriers passed between the alert system and its clients, plus a delegate for action log
 * messages.
 */
using Remoting;
using Utils;
using Seldevel.Controller;
using Seldevel.Model;

namespace Seldevel.Alerts
{
    /// <summary>
    /// Describes one client alert action event: the alert, the host and session it concerns, the
    /// action's type and serialized form, and whether the condition passed and changed state.
    /// </summary>
    [ConstructClass(ConstructType.Cascade)]
    public class ClientAlertActionFiredArgs : IClientAlertActionEventArgs
    {
        public int AlertID { get; set; }
        public string AlertName { get; set; }
        public int HostID { get; set; }
        public string SessionID { get; set; }
        public int AlertActionID { get; set; }
        public string AlertActionType { get; set; }
        public string SerializedAlertAction { get; set; }
        public bool ConditionStatePassed { get; set; }
        public bool ConditionStateChanged { get; set; }
        public ITraceEventArgs TraceEventArgs { get; set; }
        public string HistoryData { get; set; }
        public string AgentName { get; set; }
    }

    /// <summary>
    /// Pairs an alert with a host it is bound to.
    /// </summary>
    [ConstructClass(ConstructType.Cascade)]
    public class SessionAlertConfig : ISessionAlertConfig
    {
        public int AlertID { get; set; }
        public int HostID { get; set; }
    }

    /// <summary>
    /// Raised when an action writes a message to its alert's event log.
    /// </summary>
    public delegate void AlertLogEventActionEventHandler(Alert alert, AlertAction action, string message);
}
