/*
 * Declares the client settings types: workstation settings with Windows and Mac variants, internet
 * and proxy settings, an empty Windows client type, and a Windows display type that passes its
 * configuration straight to the base constructor.
 */
namespace Seldevel.Settings
{
	using System;
	using AngleSharp;
	using AngleSharp.Html.Dom;
	using AngleSharp.Dom;
	using Seldevel.Common;
	using Seldevel.Controller;
	using Remoting;

	public class WorkStationSettings : ClientSettings 
	{
		public Boolean LaunchOnStartup { get; set; }
		public DateTime HideMaintReminderTill { get; set; }
	}

	public class WindowsSettings : WorkStationSettings 
	{
		public Boolean MinimizeToTray { get; set; }
	}

	public class MacSettings : WorkStationSettings 
	{
		public Boolean DoSomeCoolMacThing { get; set; }
	}

	/// <summary>
	/// In this file only these properties carry the setting attribute, while the workstation
	/// properties above do not.
	/// </summary>
	public class InternetSettings : SettingsBase
	{
		[Setting]
		public string WhoisServerStdLookups { get; set; }
		[Setting]
		public string WhoisServerIPBlockLookups { get; set; }
		[Setting]
		public bool CheckForUpdatesAutomatically { get; set; }
		[Setting]
		public String ProxyServer { get; set; }
		[Setting]
		public Int32 ProxyServerPort { get; set; }
		[Setting]
		public String ProxyUsername { get; set; }
		[Setting]
		public String ProxyPassword { get; set; }
	}

	public class WindowsClientSettings : ClientSettings
	{
	}

	public class WindowsDisplaySettings : DisplaySettings
	{
		public WindowsDisplaySettings(BaseConfiguration baseSettings) : base(baseSettings) { }
	}
}
