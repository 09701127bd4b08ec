/*
 * Server-only configuration that starts with default collector settings and a new shared
 * configuration. It re-exposes the inherited shared settings under a setting attribute by
 * forwarding both get and set to the base property.
 */
namespace Seldevel.Settings
{
	using Seldevel.Common;
	using Seldevel.Controller;
	using Remoting;

	[ConstructClass(ConstructType.ServerOnly)]
	public class ServerConfiguration : BaseConfiguration
	{
		public ServerConfiguration()
		{
			Engine = new CollectorSettings();
			_shared = new SharedConfiguration();
		}

		[Setting]
		public CollectorSettings Engine { get; set; }

		[Setting]
		public override ISharedSettings Shared {
			get { return base.Shared; }
			set { base.Shared = value; }
		}
	}
}
