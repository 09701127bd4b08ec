using MagHubShared.Data_Transfer_Objects;
using Seldevel.Persistence;

namespace Seldevel.Controller
{
	/// <summary>
	/// Contracts of the event payloads in ProxyClientServerMessages, ClientServerMessages and the
	/// session mode change arguments, with the members their classes carry.
	/// </summary>
	public interface IMagnetoSentinelOnlineStatusChangedArgs
	{
		string SentinelUniqueID { get; set; }
		bool IsOnline { get; set; }
	}

	public interface ISentinelOfflineNotificationArgs
	{
		long SentinelID { get; set; }
		long SessionID { get; set; }
		string Message { get; set; }
		bool IsConfigured { get; set; }
	}

	public interface ISentinelInfoWithSessionCounts
	{
		int AllSessions { get; set; }
		int AssociatedSessions { get; set; }
		ClientSentinelInfo Info { get; set; }
	}

	public interface IMagnetoConnectionChangedArgs
	{
		bool Connected { get; set; }
	}

	public interface ISentinelConnectionChangedArgs
	{
		bool Connected { get; set; }
	}

	public interface IMagnetoClientConnectionChangedArgs
	{
		int State { get; set; }
	}

	public interface ISentinelClientConnectionChangedArgs
	{
		int State { get; set; }
	}

	public interface ISentinelLndDeviceDataArgs
	{
		long SentinelID { get; set; }
		string IP { get; set; }
		string MacVendorInfo { get; set; }
		string MacAddress { get; set; }
		float ResponseLatency { get; set; }
		string[] DiscoveryProtocols { get; set; }
		string[] Descriptions { get; set; }
		string Hostname { get; set; }
	}

	public interface IMaghubProtocolConfiguredArgs
	{
		bool SelfConfiguredMagneto { get; set; }
	}

	public interface IMaghubBetaMessageReceivedArgs
	{
		string Message { get; set; }
		bool Disable { get; set; }
	}

	public interface ISessionPersistenceModeChangedEventArgs
	{
		SessionPersistenceMode OldMode { get; set; }
		SessionPersistenceMode NewMode { get; set; }
	}

	public interface ISessionDynamicDnsModeChangedEventArgs
	{
		DynamicDnsMode OldMode { get; set; }
		DynamicDnsMode NewMode { get; set; }
	}

	public interface IOpenSquadResult
	{
		OpenSquadResultStatus Status { get; set; }
	}

	/// <summary>
	/// Payload of RouteChangedHandler; no code reads a member of it.
	/// </summary>
	public interface IRouteChangeEventArgs
	{
	}

	/// <summary>
	/// Status of OpenSquadResult; no code names a value of it.
	/// </summary>
	public enum OpenSquadResultStatus
	{
	}
}
