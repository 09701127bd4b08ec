/*
 * Declares data-transfer classes for sentinel and connection status messages, each marked
 * ConstructClass(DataTransferObject) with a matching interface and settable properties. Only
 * ClientSentinelInfo has logic. FromSentinelInfo builds one from a SentinelInfo, Clone copies it,
 * and two read-only helpers turn its name and online flag into text. SentinelInfoWithSessionCounts
 * wraps a ClientSentinelInfo together with two session counts.
 */
using System;
using System.Net.NetworkInformation;
using MagHubShared;
using MagHubShared.Data_Transfer_Objects;
using Remoting;

namespace Seldevel.Controller
{
	[ConstructClass(ConstructType.DataTransferObject)]
	public class MagnetoSentinelOnlineStatusChangedArgs : IMagnetoSentinelOnlineStatusChangedArgs
	{
		public MagnetoSentinelOnlineStatusChangedArgs()
		{
		}

		public string SentinelUniqueID { get; set; }
		public bool IsOnline { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class SentinelOfflineNotificationArgs : ISentinelOfflineNotificationArgs
	{
		public SentinelOfflineNotificationArgs()
		{
		}

		/// <summary>
		/// Unlike the string SentinelUniqueID in the online-status message above, this message
		/// identifies the sentinel by a long ID.
		/// </summary>
		public long SentinelID { get; set; }
		public long SessionID { get; set; }
		public string Message { get; set; }
		public bool IsConfigured { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class SentinelInfoWithSessionCounts : ISentinelInfoWithSessionCounts
	{
		public SentinelInfoWithSessionCounts()
		{
		}

		public int AllSessions { get; set; }
		public int AssociatedSessions { get; set; }
		public ClientSentinelInfo Info { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class ClientSentinelInfo : IClientSentinelInfo
	{
		public ClientSentinelInfo()
		{
		}

		public string Name { get; set; }
		public long ID { get; set; }
		public string UniqueID { get; set; }
		public bool IsOnline { get; set; }
		public string SecurityKey { get; set; }

		/// <summary>
		/// A sentinel named Lab shows as "Lab [OFFLINE]" when offline and "Lab" when online; a null
		/// Name yields just the suffix or an empty string.
		/// </summary>
		public string DisplayString
		{
			get
			{
				return Name + (IsOnline ? "" : " [OFFLINE]");
			}
		}

		/// <summary>
		/// Copies the five matching properties one for one; passing null throws a
		/// NullReferenceException when the first property is read.
		/// </summary>
		public static ClientSentinelInfo FromSentinelInfo(SentinelInfo s)
		{
			return new ClientSentinelInfo
			{
				ID = s.ID,
				IsOnline = s.IsOnline,
				Name = s.Name,
				SecurityKey = s.SecurityKey,
				UniqueID = s.UniqueID
			};
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, which suffices because every field is a string,
		/// long or bool, so setting the copy's properties leaves the original unchanged.
		/// </summary>
		public ClientSentinelInfo Clone()
		{
			return (ClientSentinelInfo)MemberwiseClone();
		}

		/// <summary>
		/// Returns text such as "Details of Lab: Disconnected" when offline or "Details of Lab:
		/// Connection Established" when online.
		/// </summary>
		public string GetDebugInfoString()
		{
			var online = $"Connection Established";
			if (!IsOnline)
			{
				online = "Disconnected";
			}

			return "Details of " + Name + ": " + online;
		}
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class MagnetoConnectionChangedArgs : IMagnetoConnectionChangedArgs
	{
		public MagnetoConnectionChangedArgs()
		{
		}

		public bool Connected { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class SentinelConnectionChangedArgs : ISentinelConnectionChangedArgs
	{
		public SentinelConnectionChangedArgs()
		{
		}

		public bool Connected { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class MagnetoClientConnectionChangedArgs : IMagnetoClientConnectionChangedArgs
	{
		public MagnetoClientConnectionChangedArgs()
		{
		}

		/// <summary>
		/// State is a bare int with no values defined in this class.
		/// </summary>
		public int State { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class SentinelClientConnectionChangedArgs : ISentinelClientConnectionChangedArgs
	{
		public SentinelClientConnectionChangedArgs()
		{
		}

		public int State { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class SentinelLndDeviceDataArgs : ISentinelLndDeviceDataArgs
	{
		public SentinelLndDeviceDataArgs()
		{
		}

		public long SentinelID { get; set; }
		public string IP { get; set; }
		public string MacVendorInfo { get; set; }
		public string MacAddress { get; set; }
		public float ResponseLatency { get; set; }
		/// <summary>
		/// Both arrays are null on a new instance until assigned.
		/// </summary>
		public string[] DiscoveryProtocols { get; set; }
		public string[] Descriptions { get; set; }
		public string Hostname { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class MaghubProtocolConfiguredArgs : IMaghubProtocolConfiguredArgs
	{
		public MaghubProtocolConfiguredArgs()
		{
		}

		public bool SelfConfiguredMagneto { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class MaghubBetaMessageReceivedArgs : IMaghubBetaMessageReceivedArgs
	{
		public MaghubBetaMessageReceivedArgs()
		{
		}

		public string Message { get; set; }
		public bool Disable { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class CloudConnectBetaStatusChangedArgs : ICloudConnectBetaStatusChangedArgs
	{
		public CloudConnectBetaStatusChangedArgs()
		{
		}

		public bool Enabled { get; set; }
	}

	[ConstructClass(ConstructType.DataTransferObject)]
	public class AgentEnablementChangedArgs : IAgentEnablementChangedArgs
	{
		public AgentEnablementChangedArgs()
		{
		}

		public bool Enabled { get; set; }
	}
}
