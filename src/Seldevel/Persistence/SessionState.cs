namespace Seldevel.Persistence
{
    /// <summary>
    /// State of a stored session as a snapshot reports it; Unknown is the default.
    /// </summary>
    public enum SessionState
    {
        Unknown,
        Active,
        Pause,
        Resume,
        Stopped_AdHoc,
        Stopped_Persist
    }
}
