using System;

namespace Seldevel.Model
{
    /// <summary>
    /// State of one CloudConnect session, as IPingServer.GetCloudConnectSessionInfos returns it
    /// (CloudConnectSessionInfo in Symphony.cs).
    /// </summary>
    public interface ICloudConnectSessionInfo
    {
        string OriginalTarget { get; }
        DateTime LastSampleSetPersistedDateTime { get; }
        DateTime LastSampleSetCollectedDateTime { get; }
        string SessionUniqueID { get; }
        long HubSessionID { get; }
        long LastSampleSetDbId { get; }
        Seldevel.Controller.CollectorMode Status { get; }
    }

    /// <summary>
    /// The hub connection state of the sentinel client (SentinelConnectionInfo in Symphony.cs).
    /// </summary>
    public interface ISentinelConnectionInfo
    {
        MagHubClient.MagHubClientConnectionState ConnectionState { get; }
        int OpenSentinelSessions { get; }
        string LastConnectionErrorMessage { get; }
    }

    /// <summary>
    /// The hub connection state of the magneto client (MagnetoConnectionInfo in Symphony.cs).
    /// </summary>
    public interface IMagnetoConnectionInfo
    {
        MagHubClient.MagHubClientConnectionState ConnectionState { get; }
        int OpenMagnetoSessions { get; }
        string LastConnectionErrorMessage { get; }
    }
}
