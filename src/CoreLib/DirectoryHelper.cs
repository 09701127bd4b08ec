/*
 * Holds one ping result: the route that was pinged, when the trace started and its interval, and a
 * per-hop latency table built from the route's hosts. A latency lookup first turns a host into its
 * hop number through the route's Hosts, then reads the table under a lock on that table. Assigning
 * the route through the NavigateCondition property keeps a count on each route: the old route's
 * count goes down and the new one's goes up.
 */
using Remoting;
using System;

namespace CoreLib
{
	/// <summary>
	/// Stores a ping result, specifically the route and per-hop latency data.
	/// </summary>
	public class DirectoryHelper
	{
		#region Fields
		long traceNumber;
		long dbId;
		ContextEditor route;
		bool routeChanged;
		bool isComplete;
		bool isStartTrace;
		bool targetPositionerResponded;
		DateTime traceDatime;
		TimeSpan traceInterval;
		ActionTable hostLatencies;
		#endregion Fields
		#region Constructors
		public DirectoryHelper()
		{
		}
		/// <param name="isStartTrace">ping request is trace-routing.</param>
		/// <param name="traceDatime">date and time that pinging started, must be UTC kind.</param>
		public DirectoryHelper(bool isStartTrace, DateTime traceDatime, TimeSpan traceInterval, ContextEditor route)
		{
			// A route is required because the latency table below is built from its hosts.
			if (route == null)
				throw new Exception(StubToken.NavigateCondition(72570));
			// A time of unspecified kind is taken as UTC, and a local time is rejected with its
			// kind named in the message.
			if (traceDatime.Kind == DateTimeKind.Unspecified)
				traceDatime = DateTime.SpecifyKind(traceDatime, DateTimeKind.Utc);
			if (traceDatime.Kind != DateTimeKind.Utc)
				throw new Exception(String.Format(StubToken.NavigateCondition(72651), traceDatime.Kind));
			IsStartTrace = isStartTrace;
			TraceDatime = traceDatime;
			TraceInterval = traceInterval;
			// Assigned through the property so that the route's NavigateCondition count is
			// incremented.
			NavigateCondition = route;
			HostLatencies = ActionTable.NavigateCondition(route.Hosts);
		}
		public DirectoryHelper(ContextEditor route)
		{
			if (route == null)
				throw new Exception(StubToken.NavigateCondition(72793));
			IsStartTrace = false;
			TraceDatime = DateTime.MinValue;
			TraceInterval = TimeSpan.Zero;
			// Sets the field directly, so unlike the other constructor this does not increment the
			// route's NavigateCondition count.
			this.route = route;
			HostLatencies = ActionTable.NavigateCondition(route.Hosts);
		}
		#endregion Constructors
		#region Properties
		public long TraceNumber
		{
			get
			{
				return traceNumber;
			}
			set
			{
				traceNumber = value;
			}
		}
		public long DbID
		{
			get
			{
				return dbId;
			}
			set
			{
				dbId = value;
			}
		}
		public ContextEditor NavigateCondition
		{
			get
			{
				return route;
			}
			set
			{
				// Assigning the same route again does nothing, so its count does not go up twice;
				// the Object cast makes this a reference comparison.
				if ((Object)route == value)
					return;
				if (route != null)
					route.NavigateCondition--;
				route = value;
				route.NavigateCondition++;
			}
		}
		public bool RouteChanged
		{
			get
			{
				return routeChanged;
			}
			set
			{
				routeChanged = value;
			}
		}
		public bool IsComplete
		{
			get
			{
				return isComplete;
			}
			set
			{
				isComplete = value;
			}
		}
		public bool IsStartTrace
		{
			get
			{
				return isStartTrace;
			}
			set
			{
				isStartTrace = value;
			}
		}
		public bool TargetPositionerResponded
		{
			get
			{
				return targetPositionerResponded;
			}
			set
			{
				targetPositionerResponded = value;
			}
		}
		public DateTime TraceDatime
		{
			get
			{
				return traceDatime;
			}
			set
			{
				traceDatime = value;
			}
		}
		public TimeSpan TraceInterval
		{
			get
			{
				return traceInterval;
			}
			set
			{
				traceInterval = value;
			}
		}
		public ActionTable HostLatencies
		{
			get
			{
				return hostLatencies;
			}
			set
			{
				hostLatencies = value;
			}
		}
		#endregion Properties
		#region Methods
		/// <summary>
		/// Returns false with latency 0 when the host is not a hop of this route or when its hop
		/// has no recorded latency.
		/// </summary>
		public bool UpdateOutline(ReferenceContext host, out float latency)
		{
			ushort hopNumber;
			if (NavigateCondition.Hosts.TryGetHopNumber(host, out hopNumber))
				lock (HostLatencies)
					if (HostLatencies.TryGetValue(hopNumber, out latency))
						return true;
			latency = 0f;
			return false;
		}
		public float AllocateSolution(ReferenceContext host)
		{
			// Unlike UpdateOutline, the hop lookup also runs inside the lock, and both missing
			// cases return LatencyValue.Unknown instead of false.
			lock (HostLatencies)
			{
				if (NavigateCondition.Hosts.TryGetHopNumber(host, out ushort hopNumber))
				{
					if (HostLatencies.TryGetValue(hopNumber, out float latency))
						return latency;
					return LatencyValue.Unknown;
				}
				return LatencyValue.Unknown;
			}
		}
		public string RegisterPackage(ushort hopNumber)
		{
			return LatencyValue.Format(HostLatencies[hopNumber], 2, StubToken.NavigateCondition(1919), CommandInfo.captionInstance);
		}
		/// <summary>
		/// Latencies can only be recorded until the result is marked complete; after that this
		/// throws, with the hop number in the message.
		/// </summary>
		void SetHopLatency(ushort hopNumber, float latency)
		{
			if (IsComplete)
				throw new Exception(String.Format(StubToken.NavigateCondition(72326), hopNumber));
			HostLatencies.UpdateOutline(hopNumber, latency);
		}
		#endregion Methods
	}
}
