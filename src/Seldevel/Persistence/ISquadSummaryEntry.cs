namespace Seldevel.Persistence
{
    /// <summary>One host of one session in a squad summary (SquadSummaryEntry is the stored form).</summary>
    public interface ISquadSummaryEntry
    {
        int DbID { get; set; }
        int SummaryDbID { get; set; }
        int SquadDbID { get; set; }
        string SessionID { get; set; }
        int HostID { get; set; }
    }
}
