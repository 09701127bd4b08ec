// Replaces MagHubClient (the cloud hub's client library, not served by any registry). Plain
// stand-in: a hub is a server that commands other machines, so these clients never connect.
// Inboxes never deliver, outbound messages are dropped, and every hub request answers that
// the client is not connected.
#pragma warning disable 67 // events the hub would raise; a client that never connects raises none

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using MagHubShared;
using MagHubShared.Data_Transfer_Objects;
using MagHubShared.Messaging.Messages.MagnetoMessages;
using MagHubShared.SessionSyncState;

namespace MagHubClient
{
    public enum MagHubClientConnectionState
    {
        Disabled,
        Disconnected
    }

    /// <summary>
    /// Supplies a viewer's registered session sync states for the given viewer ID.
    /// </summary>
    public delegate MagnetoSessionSyncState[] GetRegisteredSessionSyncStatesDelegate(string magnetoUniqueID);

    /// <summary>
    /// Thrown by every hub request of the stand-in clients.
    /// </summary>
    public class MagHubNotConnectedException : InvalidOperationException
    {
        public MagHubNotConnectedException() : base(MagHubClientBase.NotConnectedMessage)
        {
        }
    }

    public abstract class MagHubClientBase
    {
        public const string NotConnectedMessage = "Not connected to the MagHub server";

        readonly Subject<object> _inbox = new Subject<object>();
        int _closed;

        protected MagHubClientBase(MagHubConfigUrl magHubConfigUrl, string productName, string productVersion, long lastMessageID)
        {
            MagHubConfigUrl = magHubConfigUrl;
            LastConnectionErrorMessage = string.Empty;
        }

        public event Action<Exception> ContextException;
        public event Action ConnectionEstablished;
        public event Action<StreamConnectionResult> ConnectionRejected;

        public MagHubConfigUrl MagHubConfigUrl { get; }

        /// <summary>Messages received from the hub; nothing arrives, Close completes it.</summary>
        public IObservable<object> MessageInboxObservable => _inbox;

        public bool IsConnected => false;
        public MagHubClientConnectionState ConnectionState { get; private set; } = MagHubClientConnectionState.Disabled;
        public string LastConnectionErrorMessage { get; private set; }

        /// <summary>
        /// Would keep a connection to the hub alive; the stand-in has none to make and reports so.
        /// </summary>
        public void StartConnectionMaintainer()
        {
            if (Volatile.Read(ref _closed) != 0)
                return;
            LastConnectionErrorMessage = NotConnectedMessage;
            SetState(MagHubClientConnectionState.Disconnected);
        }

        public void Close()
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
                return;
            SetState(MagHubClientConnectionState.Disabled);
            _inbox.OnCompleted();
        }

        void SetState(MagHubClientConnectionState state)
        {
            if (ConnectionState == state)
                return;
            ConnectionState = state;
            OnConnectionStateChanged((int)state);
        }

        protected abstract void OnConnectionStateChanged(int state);

        /// <summary>Outbound messages are dropped: there is no hub to take them.</summary>
        public void PostOutboundMessage(object message)
        {
        }

        public Task<bool> SendOutboundMessage(object message) => Task.FromResult(false);

        protected static Task<T> NotConnected<T>() => Task.FromException<T>(new MagHubNotConnectedException());
    }

    /// <summary>
    /// The viewer role's client.
    /// </summary>
    public class MagnetoClient : MagHubClientBase
    {
        public MagnetoClient(MagHubConfigUrl magHubConfigUrl, string productName, string productVersion, long lastMessageID,
            GetRegisteredSessionSyncStatesDelegate getRegisteredSessionSyncStates)
            : base(magHubConfigUrl, productName, productVersion, lastMessageID)
        {
            MagnetoMessageOutboxQueue = new ActionBlock<object>(m => PostOutboundMessage(m));
        }

        /// <summary>Raised with the new MagHubClientConnectionState as an int.</summary>
        public event Action<int> ConnectionChanged;

        public string MagnetoUniqueID => MagHubConfigUrl?.UniqueID;

        public ITargetBlock<object> MagnetoMessageOutboxQueue { get; }

        protected override void OnConnectionStateChanged(int state) => ConnectionChanged?.Invoke(state);

        public Task<(bool success, string result)> GetAutoSentinelConfigLink() => Task.FromResult((false, NotConnectedMessage));

        public Task<(bool success, string result)> GetSentinelConfigLink(string sentinelName) => Task.FromResult((false, NotConnectedMessage));

        public Task<(bool success, string result)> SendSentinelAutoConfigLink(string hubMessagingPath) => Task.FromResult((false, NotConnectedMessage));

        public Task<(bool success, string result)> SendMagicLink(string brandName, string uri) => Task.FromResult((false, NotConnectedMessage));

        public Task DeleteSentinel(string sentinelID) => NotConnected<bool>();

        public Task<(int allSessions, int associatedSessions, SentinelInfo sentinelInfo)> GetSentinelInfo(long sentinelID)
            => NotConnected<(int, int, SentinelInfo)>();

        public Task<T> SendMessageWithExpectedResponse<T>(CancellationToken token, object message, Func<T, bool> isExpectedResponse)
            => NotConnected<T>();
    }

    /// <summary>
    /// A request to the hub made by the agent role's client.
    /// </summary>
    public class MagHubRequest<T>
    {
        public Task<T> Send() => Task.FromException<T>(new MagHubNotConnectedException());
    }

    public class RegisterSentinelRequest : MagHubRequest<SentinelInfo>
    {
        public RegisterSentinelRequest(string sentinelName)
        {
            SentinelName = sentinelName;
        }

        public string SentinelName { get; }

        /// <summary>Set once the hub answered; stays null here.</summary>
        public SentinelInfo ClientSentinelInfo { get; private set; }
    }

    /// <summary>
    /// The remote-agent role's client.
    /// </summary>
    public class SentinelClient : MagHubClientBase
    {
        readonly ConcurrentDictionary<long, SentinelSessionSyncState> _syncStates = new ConcurrentDictionary<long, SentinelSessionSyncState>();

        public SentinelClient(MagHubConfigUrl magHubConfigUrl, string productName, string productVersion, long lastMessageID)
            : base(magHubConfigUrl, productName, productVersion, lastMessageID)
        {
        }

        /// <summary>Raised with the new MagHubClientConnectionState as an int.</summary>
        public event Action<int> ConnectionStateChanged;

        public event Action<SentinelSessionSyncState[]> SyncStatesUpdated;

        /// <summary>Raised when the hub closes one of this agent's sessions.</summary>
        public event Action<CloseMessage> SentinelSessionClosed;

        public string SentinelUniqueID => MagHubConfigUrl?.UniqueID;

        /// <summary>The hub's numeric ID for this agent; 0 until the hub assigns one.</summary>
        public long SentinelID { get; private set; }

        protected override void OnConnectionStateChanged(int state) => ConnectionStateChanged?.Invoke(state);

        public void AddSessionSyncState(SentinelSessionSyncState state)
        {
            _syncStates[state.SessionID] = state;
            SyncStatesUpdated?.Invoke(new List<SentinelSessionSyncState>(_syncStates.Values).ToArray());
        }

        /// <summary>
        /// The sync state of a session; one starting at zero is added for an unknown session.
        /// </summary>
        public SentinelSessionSyncState GetSyncStateForSession(long sessionID)
            => _syncStates.GetOrAdd(sessionID, id => new SentinelSessionSyncState { SessionID = id });

        public MagHubRequest<SentinelInfo[]> CreateGetSentinelsRequest() => new MagHubRequest<SentinelInfo[]>();

        public MagHubRequest<int> CreateGetSentinelCountRequest() => new MagHubRequest<int>();

        public MagHubRequest<bool> CreateStartSlaveLanDiscoveryRequest(long sentinelID, string requestGuid, bool useArp, bool useSsdp, bool useSubnetping, bool useZeroconf)
            => new MagHubRequest<bool>();

        public MagHubRequest<bool> CreateStopSlaveLanDiscoveryRequest(long sentinelID, string requestGuid) => new MagHubRequest<bool>();

        public RegisterSentinelRequest CreateRegisterSentinelRequest(string sentinelName) => new RegisterSentinelRequest(sentinelName);
    }
}
