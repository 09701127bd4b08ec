namespace Seldevel.Persistence
{
    /// <summary>
    /// What happened to a stored session: it was persisted for the first time, or deleted.
    /// </summary>
    public enum SessionPersistenceUpdateType
    {
        NewSessionPersisted,
        SessionDeleted
    }
}
