namespace Seldevel.Controller
{
    /// <summary>
    /// One loaded collector and the session it records, as listed for a workspace package.
    /// </summary>
    public interface ICollectorSessionData
    {
        string CollectorID { get; }
        string SessionID { get; }
    }
}
