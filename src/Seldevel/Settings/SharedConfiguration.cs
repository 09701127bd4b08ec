/*
 * Settings common to server and client: a description plus warning and critical latency levels.
 */
namespace Seldevel.Settings
{
	using System;
	using Newtonsoft.Json;
	using Seldevel.Common;
	using Seldevel.Controller;
	using Remoting;

	[ConstructClass(ConstructType.ServerAndClient)]
	public class SharedConfiguration : SettingsBase, ISharedSettings
	{
		[Setting]
		public String Description { get; set; }

		/// <summary>
		/// The warning level carries 100 and the critical level 200 in the same attribute position,
		/// and their other two arguments match.
		/// </summary>
		[Setting(100, ProductOS.NotSpecified, true)]
		public Int32 LatencyLevelWarn { get; set; }
		[Setting(200, ProductOS.NotSpecified, true)]
		public Int32 LatencyLevelCritical { get; set; }
	}
}
