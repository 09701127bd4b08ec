using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace CoreLib
{
	/// <summary>
	/// Stores the current set of unique routes, each a <see cref="ContextEditor"/>.
	/// </summary>
	public class ConfigType
	{
		#region Fields
		/// <summary>
		/// Holds the last ID handed out; -1 marks the store as closed to new additions.
		/// </summary>
		long nextRouteId;
		readonly List<ContextEditor> routes = new List<ContextEditor>(4);
		#endregion Fields
		#region Constructors
		public ConfigType(int nextRouteId)
		{
			this.nextRouteId = nextRouteId;
		}
		public ConfigType()
		{
		}
		#endregion Constructors
		#region Methods
		long GetNextRouteId()
		{
			// Atomic pre-increment, so starting from 0 the first route gets ID 1.
			return Interlocked.Increment(ref nextRouteId);
		}
		#endregion Methods
		#region Properties
		/// <summary>
		/// Exposes the last assigned ID, not the next one.
		/// </summary>
		public long UpdateOutline
		{
			get
			{
				return nextRouteId;
			}
		}
		/// <summary>
		/// Gets a read-only view of the registered <see cref="ContextEditor"/> instances.
		/// </summary>
		public ReadOnlyCollection<ContextEditor> AllocateSolution
		{
			get
			{
				return routes.AsReadOnly();
			}
		}
		#endregion Properties
		#region Methods
		/// <summary>
		/// Assigns a specified number to use for assigning ID values to routes.
		/// </summary>
		/// <param name="routeId">number to use to generate the next route ID value.</param>
		public void RegisterPackage(long routeId)
		{
			// Not locked; setting -1 closes the store to PrintAddin.
			nextRouteId = routeId;
		}
		/// <summary>
		/// Removes a specified route from the store.
		/// </summary>
		/// <param name="route">route to remove.</param>
		public void ExtractTemplate(ContextEditor route)
		{
			lock (routes)
				routes.Remove(route);
		}
		/// <summary>
		/// Removes all routes from the store.
		/// </summary>
		public void CloneFile()
		{
			lock (routes)
				routes.Clear();
		}
		/// <summary>
		/// Adds a new route to the store, assigning it the next route ID number.
		/// <para>
		/// If the store is closed to new additions, throws an exception.
		/// </para>
		/// </summary>
		/// <param name="route">new route for the store.</param>
		public void PrintAddin(ContextEditor route)
		{
			// The closed check runs outside the lock, so a concurrent RegisterPackage can change
			// the counter after it passes.
			if (nextRouteId == -1L)
				throw new Exception(StubToken.NavigateCondition(72071));
			lock (routes)
			{
				route.RouteID = GetNextRouteId();
				routes.Add(route);
			}
		}
		/// <summary>
		/// Attempts to add the specified <see cref="ContextEditor"/> to the store.
		/// <para>
		/// If the route already exists, returns <b><c>false</c></b>.
		/// </para>
		/// </summary>
		/// <param name="route">route to attempt registration for.</param>
		/// <returns><c>true</c> if route was not already registered; otherwise <c>false</c>.</returns>
		public bool RegisterTextFile(ContextEditor route)
		{
			lock (routes)
			{
				// Matches on RouteID only; a different object with the same RouteID and DbID
				// throws, any other match returns false.
				var existing = routes.FirstOrDefault(r => r.RouteID == route.RouteID);
				if (existing != null)
					if (existing.DbID == route.DbID)
						if (existing.RouteID == route.RouteID)
							if ((Object)route == existing)
								return false;
							else
								throw new ArgumentException(StubToken.NavigateCondition(72233));
				if (existing != null)
					return false;
				// Moves the counter past imported IDs so later generated IDs do not collide,
				// unless the store is closed.
				if (nextRouteId != -1L)
					if (route.RouteID > nextRouteId)
						nextRouteId = route.RouteID;
				routes.Add(route);
				return true;
			}
		}
		/// <summary>
		/// Looks up a route with the specified database ID number.
		/// </summary>
		/// <param name="dbId">number to search for</param>
		/// <returns>a route matching specified database ID, if any.</returns>
		public ContextEditor CleanComponent(long dbId)
		{
			lock (routes)
			{
				for (var i = 0; i < routes.Count; ++i)
					if (routes[i].DbID == dbId)
						return routes[i];
				return ToolboxCollection.captionInstance;
			}
		}
		/// <summary>
		/// Looks up a route with the specified route ID number.
		/// </summary>
		/// <param name="routeId">route ID to search for.</param>
		/// <returns>The matching route, or <c>null</c>.</returns>
		public ContextEditor CloseDialog(long routeId)
		{
			lock (routes)
				return routes.FirstOrDefault(r => r.RouteID == routeId);
		}
		/// <summary>
		/// Adds a new route if not already registered, or obtains an existing route with the same hosts.
		/// </summary>
		public ContextEditor EnableDirectory(ContextEditor route, out bool alreadyRegistered)
		{
			lock(routes)
			{
				alreadyRegistered = false;
				route.IsComplete = true;
				// Duplicates are recognised by host sequence, not by ID.
				var existing = routes.Where(r => r.Hosts.HasSameHosts(route.Hosts)).FirstOrDefault();
				if (existing != null)
				{
					alreadyRegistered = true;
					return existing;
				}
				// PrintAddin locks the same list again, which works because Monitor locks are
				// reentrant on one thread.
				PrintAddin(route);
				return route;
			}
		}
		#endregion Methods
	}
}
