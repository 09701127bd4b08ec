namespace Seldevel.Persistence
{
    /// <summary>
    /// How far a session has been synchronised with the hub: the last row id sent per kind.
    /// </summary>
    public interface ISessionSyncState
    {
        long HubSessionID { get; set; }
        long HubSentinelID { get; set; }
        string SessionUniqueID { get; set; }
        long LastCommentUpdateID { get; set; }
        long LastExceptionBundleID { get; set; }
        long LastHostUpdateID { get; set; }
        long LastRouteID { get; set; }
        long LastSampleSetID { get; set; }
    }
}
