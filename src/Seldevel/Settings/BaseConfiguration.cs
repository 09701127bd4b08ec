namespace Seldevel.Settings
{
	using System;

	/// <summary>
	/// What a named configuration offers to callers that only need to list or show it.
	/// </summary>
	public interface IBaseConfiguration
	{
		String ID { get; set; }
		String Name { get; set; }
		ISharedSettings Shared { get; set; }
	}

	/// <summary>
	/// The part of a configuration that client and server share: the latency levels.
	/// </summary>
	public interface ISharedSettings
	{
		String Description { get; set; }
		Int32 LatencyLevelWarn { get; set; }
		Int32 LatencyLevelCritical { get; set; }
	}

	/// <summary>
	/// A named configuration identified by ID. The shared part is kept in _shared, which the
	/// subclasses fill in their constructors; only a subclass that marks Shared as a setting
	/// saves it.
	/// </summary>
	public abstract class BaseConfiguration : SettingsBase, IBaseConfiguration
	{
		protected ISharedSettings _shared;

		[Setting]
		public String ID { get; set; }

		[Setting]
		public String Name { get; set; }

		public virtual ISharedSettings Shared
		{
			get { return _shared; }
			set { _shared = value; }
		}
	}
}
