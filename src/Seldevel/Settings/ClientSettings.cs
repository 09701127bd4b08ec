namespace Seldevel.Settings
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// Settings of the client side (client_settings.json): its list of configurations, each
	/// paired with a server configuration through the same ID.
	/// </summary>
	public class ClientSettings : SettingsBase
	{
		public ClientSettings()
		{
			Configurations = new List<ClientConfiguration>();
		}

		[Setting]
		public List<ClientConfiguration> Configurations { get; set; }

		/// <summary>
		/// The first configuration, or null when there is none.
		/// </summary>
		public ClientConfiguration GetDefaultConfiguration()
		{
			return Configurations.FirstOrDefault();
		}

		/// <summary>
		/// The configuration with the given ID, else the default one.
		/// </summary>
		public ClientConfiguration GetConfiguration(string configID)
		{
			return Configurations.FirstOrDefault(c => c.ID == configID) ?? GetDefaultConfiguration();
		}
	}

	/// <summary>
	/// How the graphs of a configuration are drawn. The latency levels come from the shared part
	/// of the configuration that owns these settings.
	/// </summary>
	public class DisplaySettings : SettingsBase
	{
		private readonly BaseConfiguration _owner;

		public DisplaySettings(BaseConfiguration baseSettings)
		{
			_owner = baseSettings;
		}

		/// <summary>
		/// Display settings with all defaults, owned by a new client configuration.
		/// </summary>
		public static DisplaySettings GetDefaults()
		{
			return new ClientConfiguration().DisplaySettings;
		}

		public Int32 LatencyLevelWarn
		{
			get { return _owner.Shared.LatencyLevelWarn; }
		}

		public Int32 LatencyLevelCritical
		{
			get { return _owner.Shared.LatencyLevelCritical; }
		}

		[Setting(true)]
		public Boolean GraphPacketLoss { get; set; }

		/// <summary>
		/// The packet loss percentage drawn at the full graph height.
		/// </summary>
		[Setting(30)]
		public Int32 LostPacketPc { get; set; }

		[Setting(false)]
		public Boolean DrawLineToShowMinMaxRange { get; set; }

		/// <summary>
		/// Latency scale of the time graphs in ms: a positive value is a fixed scale, -2 one scale
		/// shared by all graphs, anything else each graph's own maximum.
		/// </summary>
		[Setting(-1)]
		public Int32 ScaleSampleTimesMS { get; set; }

		[Setting(true)]
		public Boolean ShowRouteGraph { get; set; }

		[Setting(true)]
		public Boolean ShowJitterGraphs { get; set; }

		/// <summary>
		/// Graphs lower than this (in pixels) hide their route graph.
		/// </summary>
		[Setting(100)]
		public Int32 RouteHideHeight { get; set; }

		/// <summary>
		/// Graphs lower than this (in pixels) hide their jitter graph.
		/// </summary>
		[Setting(100)]
		public Int32 JitterHideHeight { get; set; }
	}

	/// <summary>
	/// General client options; it adds no settings of its own yet.
	/// </summary>
	public class GeneralSettings : SettingsBase
	{
	}

	/// <summary>
	/// Hub client state (maghub_client.json): the last message read from each Magneto and
	/// Sentinel link, by the link's unique ID, and the last exception bundle sent.
	/// </summary>
	public class MagHubClientSettings
	{
		public MagHubClientSettings()
		{
			MagnetoLastMessageIDs = new Dictionary<string, long>();
			SentinelLastMessageIDs = new Dictionary<string, long>();
		}

		public Dictionary<string, long> MagnetoLastMessageIDs { get; set; }

		public Dictionary<string, long> SentinelLastMessageIDs { get; set; }

		public long LastSentinelExceptionBundleID { get; set; }
	}
}
