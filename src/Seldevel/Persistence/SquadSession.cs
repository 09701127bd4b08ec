/*
 * Plain mutable record of one squad session's values; the empty constructor and public setters let
 * it be created blank and filled property by property.
 */
using Remoting;

namespace Seldevel.Persistence
{
    [ConstructClass]
    public class SquadSession : ISquadSession
    {
        public SquadSession()
        {

        }

        public int DbID { get; set; }

        public string SessionID { get; set; }

        public int SquadDbID { get; set; }

        public string ConfigID { get; set; }

        public int TraceInterval { get; set; }

        public int RunningState { get; set; }

        public string SentinelID { get; set; }
    }
}
