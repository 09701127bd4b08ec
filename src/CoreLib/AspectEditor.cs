using Remoting;
using Seldevel.Model;

namespace CoreLib
{
	/// <summary>
	/// Groups the hosts of a route with one statistics record each.
	/// </summary>
	[ConstructClass(ConstructType.Primitive)]
	public class AspectEditor : IRouteHostStats
	{
		#region Fields
		int[] routeHosts;
		IRouteHostStat[] stats;
		#endregion Fields
		#region Constructors
		public AspectEditor()
		{
		}
		#endregion Constructors
		#region Properties
		public int[] RouteHosts
		{
			get
			{
				return routeHosts;

			}
			set
			{
				routeHosts = value;
			}
		}

		/// <summary>
		/// Maintains records containing diagnostic data.
		/// </summary>
		/// <returns>array of a diagnostic data structures.</returns>
		public IRouteHostStat[] Stats
		{
			get
			{
				return stats;
			}
			set
			{
				stats = value;
			}
		}
		#endregion Properties
		#region Methods
		/// <summary>
		/// Assigns the specified statistic definitions to every stored record.
		/// </summary>
		/// <param name="statDefs">guide for how to assign values to statistics.</param>
		public void SetStatDefs(SolutionConverter statDefs)
		{
			// Statistics deserialized without definitions need StatDefs assigned before the typed
			// accessors can resolve columns.
			if (Stats != null)
				foreach (IRouteHostStat i in Stats)
					i.StatDefs = statDefs;
		}
		#endregion Methods
	}
}
