/*
 * Plain data types for stored alert configuration. An alert config points to its condition by
 * ConditionID and to its actions by ActionIDs. A bundle carries one alert together with that
 * condition and those actions, so they can be upserted together. Separate binding records attach
 * an alert to a session's host or to an IP mask.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Seldevel.Alerts
{
    public class AlertComponentConfigBundle
    {
        /// <summary>
        /// Starts as an empty list, so a bundle with no actions removes and adds none on upsert.
        /// </summary>
        public List<AlertActionConfig> ActionConfigs { get; set; } = new List<AlertActionConfig>();
        public AlertConfig AlertConfig { get; set; }
        public AlertConditionConfig ConditionConfig { get; set; }
    }

    public class HostMaskAlertBinding
    {
        public int ID { get; set; }
        public int AlertID { get; set; }
        public global::Utils.IPMask IPMask { get; set; }
    }

    public class SessionHostAlertBinding
    {
        public SessionHostAlertBinding() { }
        public SessionHostAlertBinding(int id, int alertID, string sessionID, int hostID)
        {
            ID = id;
            AlertID = alertID;
            SessionID = sessionID;
            HostID = hostID;
        }
        public int ID { get; set; }
        public int AlertID { get; set; }
        public string SessionID { get; set; }
        public int HostID { get; set; }
    }

    public class AlertConfig
    {
        public AlertConfig() { }

        public int ID { get; set; }
        public int ConditionID { get; set; }
        public string Name { get; set; } = string.Empty;
        public List<int> ActionIDs { get; set; } = new List<int>();
    }

    public class AlertConfigWithTargetInfo
    {
        public AlertConfig Config { get; set; }
        public IList<HostMaskAlertBinding> Masks { get; } = new List<HostMaskAlertBinding>();
        public int Targets { get; set; }
    }

    public class AlertConditionConfig
    {
        public AlertConditionConfig() { }

        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Raw JSON settings; EmailAlertTemplateDataSource reads a numeric entry keyed by the
        /// RouteChangedCondition type name from it.
        /// </summary>
        public JObject ConfigData { get; set; }
        public string ConditionType { get; set; }
    }

    public class AlertActionConfig
    {
        public AlertActionConfig() { }

        public int ID { get; set; }
        public string Name { get; set; } = string.Empty;
        public JObject ConfigData { get; set; }
        public string ActionType { get; set; }
        public ConditionStateTrigger StateTrigger { get; set; }
    }
}
