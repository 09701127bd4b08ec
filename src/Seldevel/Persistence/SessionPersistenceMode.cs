namespace Seldevel.Persistence
{
    /// <summary>
    /// How a session is kept: AdHoc stays in memory only, OnlyForcePersisted is written only when
    /// persisting is forced, PersistLocally is written to the session files.
    /// </summary>
    public enum SessionPersistenceMode
    {
        AdHoc,
        OnlyForcePersisted,
        PersistLocally
    }
}
