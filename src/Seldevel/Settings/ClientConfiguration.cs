/*
 * Holds client settings by storing the given shared configuration (a new one by default) and then
 * building display settings that refer back to this object.
 */
namespace Seldevel.Settings
{
	using Seldevel.Common;

	public class ClientConfiguration : BaseConfiguration
	{
		public ClientConfiguration() : this(new SharedConfiguration())
		{
		}

		public ClientConfiguration(SharedConfiguration shared)
		{
			_shared = shared;
			DisplaySettings = new DisplaySettings(this);
		}

		[Setting]
		public DisplaySettings DisplaySettings { get; set; }
	}
}
