namespace Seldevel.Persistence
{
    /// <summary>
    /// Payload of a session persistence update (SessionPersistenceUpdateArgs is the sent form).
    /// </summary>
    public interface ISessionPersistenceUpdateArgs
    {
        string SessionID { get; set; }
        SessionPersistenceUpdateType UpdateType { get; set; }
    }
}
