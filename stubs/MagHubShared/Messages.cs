// Replaces MagHubShared (the cloud hub's shared library, not served by any registry): the
// messages exchanged with the hub, as plain data types. Plain stand-in: nothing sends them.
using System;

namespace MagHubShared.Messaging.Messages.HubMessages
{
    public class ClientOnlineStatusChangeMessage
    {
        public string ClientUniqueID { get; set; }
        public bool IsOnline { get; set; }
    }

    public class SessionDeletedMessage
    {
    }

    public class SentinelDeletedMessage
    {
    }

    public class NotificationAboutOfflineSentinelMessage
    {
        public long SentinelID { get; set; }
        public long SessionID { get; set; }
        public string Message { get; set; }
        public bool IsConfigured { get; set; }
    }

    public class SentinelSupportTicketMessage
    {
        public long SentinelID { get; set; }
        public string MagnetoUniqueID { get; set; }
    }

    public class UpdateClientVersionMessage
    {
    }

    public class BetaEndedMessage
    {
    }

    public class AdminSessionAppropriationMessage
    {
    }
}

namespace MagHubShared.Messaging.Messages.MagnetoMessages
{
    /// <summary>
    /// A command from a viewer to one session on an agent.
    /// </summary>
    public interface IMagnetoMessageForSession
    {
        long SessionID { get; set; }
    }

    public class CloseMessage : IMagnetoMessageForSession
    {
        public long SessionID { get; set; }
    }

    public class StartMessage : IMagnetoMessageForSession
    {
        public long SessionID { get; set; }
    }

    public class PauseMessage : IMagnetoMessageForSession
    {
        public long SessionID { get; set; }
    }

    public class SetSettingsMessage : IMagnetoMessageForSession
    {
        public long SessionID { get; set; }
        public string ConfigID { get; set; }
        public string ConfigJson { get; set; }
        public string GenericPacketType { get; set; }
    }

    public class TraceIntervalMessage : IMagnetoMessageForSession
    {
        public long SessionID { get; set; }
        /// <summary>Milliseconds.</summary>
        public uint Interval { get; set; }
    }

    /// <summary>
    /// Sent by a viewer: asks an agent to create a session.
    /// </summary>
    public class CreateNewSessionMessage
    {
        public long SentinelID { get; set; }
        public string RequestUniqueID { get; set; }
        public string MagnetoUniqueID { get; set; }
        public string ConfigID { get; set; }
        public string ConfigJson { get; set; }
        public string GenericPacketType { get; set; }
        public string TargetDescription { get; set; }
        /// <summary>Milliseconds.</summary>
        public uint TraceInterval { get; set; }
    }

    /// <summary>
    /// The request as the hub hands it to the agent, with the session it allotted.
    /// </summary>
    public class CreateNewSessionRequestMessage
    {
        public long SentinelID { get; set; }
        public string SentinelUniqueID { get; set; }
        public long SessionID { get; set; }
        public string SessionUniqueID { get; set; }
        public string RequestUniqueID { get; set; }
        public string MagnetoUniqueID { get; set; }
        public string ConfigID { get; set; }
        public string ConfigJson { get; set; }
        public string GenericPacketType { get; set; }
        public string TargetDescription { get; set; }
        /// <summary>Milliseconds.</summary>
        public uint TraceInterval { get; set; }
    }

    public class LndRequestMessage
    {
        public string RequestGuid { get; set; }
        public string MagnetoUniqueID { get; set; }
        public bool UseProtocolArp { get; set; }
        public bool UseProtocolSubnetPing { get; set; }
        public bool UseProtocolSsdp { get; set; }
        public bool UseProtocolZeroconf { get; set; }
    }

    public class LndStopMessage
    {
        public string RequestGuid { get; set; }
    }
}

namespace MagHubShared.Messaging.Messages.SentinelMessages
{
    public class HostMessageData
    {
        public long ObjectID { get; set; }
        public int HostID { get; set; }
        public string IPAddress { get; set; }
        public string Hostname { get; set; }
        public string Alias { get; set; }
    }

    public class RouteMessageData
    {
        public long ObjectID { get; set; }
        public int[] HostIDs { get; set; }
    }

    public class SampleSetMessageData
    {
        public long ObjectID { get; set; }
        public long SampleSetDateTime { get; set; }
        public bool IsStartTrace { get; set; }
        /// <summary>4-byte floats, one per hop.</summary>
        public byte[] Latencies { get; set; }
        public long RouteID { get; set; }
        /// <summary>Milliseconds.</summary>
        public uint TraceInterval { get; set; }
    }

    public class CommentMessageData
    {
        public long ObjectID { get; set; }
        public long CommentID { get; set; }
        public string CommentValue { get; set; }
        public long DateTime { get; set; }
        public bool Deleted { get; set; }
    }

    public class ExceptionBundleMessageData
    {
        public long ObjectID { get; set; }
        public string ExceptionBundleJson { get; set; }
    }

    /// <summary>
    /// Session data an agent sends to the viewers; any of the arrays may be null.
    /// </summary>
    public class BatchUpdateMessage
    {
        public long SessionID { get; set; }
        public HostMessageData[] HostUpdates { get; set; }
        public RouteMessageData[] NewRoutes { get; set; }
        public SampleSetMessageData[] NewSampleSets { get; set; }
        public CommentMessageData[] CommentUpdates { get; set; }
        public ExceptionBundleMessageData[] ExceptionBundles { get; set; }
    }

    public class CreateNewSessionResultMessage
    {
        public long SentinelID { get; set; }
        public string SentinelUniqueID { get; set; }
        public long SessionID { get; set; }
        public string SessionUniqueID { get; set; }
        public string RequestUniqueID { get; set; }
        public string MagnetoUniqueID { get; set; }
        public bool Successful { get; set; }
        public string ErrorMessage { get; set; }
        public string TargetHostname { get; set; }
        public string TargetIPAddress { get; set; }
    }

    public class LndRequestAcceptedMessage
    {
        public string RequestGuid { get; set; }
        public string MagnetoUniqueID { get; set; }
    }

    public class LndDeviceData
    {
        public string IP { get; set; }
        public string Hostname { get; set; }
        public string MacAddress { get; set; }
        public string MacVendorInfo { get; set; }
        public float ResponseLatency { get; set; }
        public string[] Descriptions { get; set; }
        public string[] DiscoveryProtocols { get; set; }
    }

    public class LndDataMessage
    {
        public long SentinelID { get; set; }
        public string MagnetoUniqueID { get; set; }
        public string RequestGuid { get; set; }
        public LndDeviceData[] LndDevices { get; set; }
    }
}

namespace MagHubShared.Data_Transfer_Objects
{
    public class SentinelInfo
    {
        public long ID { get; set; }
        public string UniqueID { get; set; }
        public string Name { get; set; }
        public string SecurityKey { get; set; }
        public bool IsOnline { get; set; }
    }
}

namespace MagHubShared.SessionSyncState
{
    /// <summary>
    /// What an agent has already sent to the hub for one session (last object IDs per kind).
    /// </summary>
    public class SentinelSessionSyncState
    {
        public long SentinelID { get; set; }
        public long SessionID { get; set; }
        public string SessionUniqueID { get; set; }
        public string OriginalTarget { get; set; }
        public long LastExceptionBundleID { get; set; }
        public long LastHostUpdateID { get; set; }
        public long LastRouteID { get; set; }
        public long LastCommentUpdateID { get; set; }
        public long LastSampleSetID { get; set; }
    }

    /// <summary>
    /// What a viewer has already received from the hub for one session.
    /// </summary>
    public class MagnetoSessionSyncState
    {
    }
}

namespace MagHubShared.SessionData
{
    /// <summary>
    /// The hub's session data namespace; callers import it, nothing in it is called here.
    /// </summary>
    public static class SessionDataInfo
    {
    }
}
