namespace Seldevel.Persistence
{
    /// <summary>One session's membership in a squad (SquadSession is the stored form).</summary>
    public interface ISquadSession
    {
        int DbID { get; set; }
        string SessionID { get; set; }
        int SquadDbID { get; set; }
        string ConfigID { get; set; }
        int TraceInterval { get; set; }
        int RunningState { get; set; }
        string SentinelID { get; set; }
    }
}
