using System;

namespace Seldevel.Alerts
{
    /// <summary>
    /// Returns all the values for an alert log entry plus the Host that the alert is operating on
    /// </summary>
    public class AlertLogEntryModel
    {
        private readonly AlertLogEntry _entry;
        /// <summary>
        /// Pairs a stored entry with a host name resolved by the caller; the entry's fields are
        /// read through, not copied.
        /// </summary>
        public AlertLogEntryModel(AlertLogEntry entry, string hostName)
        {
            _entry = entry;
            HostName = hostName;
        }

        public string Description
        {
            get { return _entry.ActionDesc; }
        }

        public Alerts.ConditionTriggeredState ConditionState
        {
            get { return _entry.ConditionState; }
        }

        public DateTime Timestamp
        {
            get { return _entry.Timestamp; }
        }

        public string HostName
        {
            get;
        }
    }
}
