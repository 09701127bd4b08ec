/*
 * Mutable record for one summary line, whose SummaryDbID and SquadDbID hold integer IDs, created
 * empty and filled through public setters.
 */
using Remoting;

namespace Seldevel.Persistence
{
    [ConstructClass]
    public class SquadSummaryEntry : ISquadSummaryEntry
    {
        public SquadSummaryEntry()
        {

        }

        public int DbID { get; set; }

        public int SummaryDbID { get; set; }

        public int SquadDbID { get; set; }

        public string SessionID { get; set; }

        public int HostID { get; set; }
    }
}
