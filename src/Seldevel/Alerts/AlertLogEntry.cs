/*
 * Log record for an alert action: the alert, action, condition, session and host involved, when it
 * happened, the condition state and a description.
 */
using Remoting;
using System;

namespace Seldevel.Alerts
{
    [ConstructClass(ConstructType.Cascade)]
    public class AlertLogEntry : IAlertLogEntry
    {
        public int ID { get; set; }
        public int AlertID { get; set; }
        public int AlertActionID { get; set; }
        public string AlertActionType { get; set; }
        public int AlertConditionID { get; set; }
        public string SessionID { get; set; }
        public int HostID { get; set; }
        public DateTime Timestamp { get; set; }
        public ConditionTriggeredState ConditionState { get; set; }
        public string ActionDesc { get; set; }
    }
}
