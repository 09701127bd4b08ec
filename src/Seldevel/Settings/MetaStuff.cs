/*
 * A plain holder of four string values that implements IMetaStuff and is marked for construction
 * on both server and client.
 */
namespace Seldevel.Settings
{
	using System;
	using Seldevel.Common;
	using Remoting;

	[ConstructClass(ConstructType.ServerAndClient)]
	public class MetaStuff : IMetaStuff
	{
		public String Traits { get; set; }
		public String Reference { get; set; }
		public String Settings { get; set; }
		public String Template { get; set; }
	}
}
