/*
 * Holds a sentinel ID, session ID and Magneto unique ID alongside that session's sync state, with
 * no logic of its own.
 */
using MagHubShared.SessionSyncState;

namespace Seldevel.Controller
{
    public class MagnetoSessionSyncStateEntry
    {
        public MagnetoSessionSyncStateEntry()
        { }
        public string MagnetoUniqueID { get; set; }
        public long SentinelID { get; set; }
        public long SessionID { get; set; }

        public MagnetoSessionSyncState SessionSyncState { get; set; }
    }
}
