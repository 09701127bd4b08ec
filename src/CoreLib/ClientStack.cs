/*
 * Builds one AlertLogEntryModel per alert log entry, pairing each with the display name of the
 * target host of the collector behind that entry's session; LogEntries exposes this list, fixed at
 * construction.
 */
using System.Collections.Generic;
using Seldevel.Alerts;

namespace CoreLib
{
    public class ClientStack : ComponentInvoker
    {
        private readonly IList<AlertLogEntryModel> _logEntries = new List<AlertLogEntryModel>();
        public ClientStack(IAlertSystem alertSystem, Seldevel.Controller.IPingServer server)
        {
            var entries = alertSystem.GetAlertLogEntries();
            // Caches collectors by session ID, so the server is asked about each session once,
            // however many entries share it.
            var sessions = new Dictionary<string, Seldevel.Controller.ICollector>();

            foreach (var entry in entries)
            {
                Seldevel.Controller.ICollector session;

                if (sessions.ContainsKey(entry.SessionID))
                    session = sessions[entry.SessionID];
                else
                {
                    var sessionID = server.GetCollectorIDBySessionID(entry.SessionID);
                    session = server.GetCollectorByID(sessionID);
                    // A null collector means the session is not loaded yet, so it is loaded and
                    // the collector fetched again by the ID that LoadSession returns.
                    if (session == null)
                    {
                        var id = server.LoadSession(entry.SessionID);
                        session = server.GetCollectorByID(id);
                    }
                    sessions.Add(entry.SessionID, session);
                }
                var logEntry = new AlertLogEntryModel(entry, session.TargetHost.FullDisplayName);
                _logEntries.Add(logEntry);
            }
        }

        public IEnumerable<AlertLogEntryModel> LogEntries => _logEntries;
    }
}
