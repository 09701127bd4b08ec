
namespace CoreLib
{
	public class ProjectEventArgs
	{
		public bool captionInstance;

		/// <summary>
		/// Starts in the same state that NavigateCondition restores, so reused instances match
		/// fresh ones.
		/// </summary>
		public ProjectEventArgs()
		{
			this.NavigateCondition();
		}

		/// <summary>
		/// Gets or sets the bucket number.
		/// </summary>
		/// <value>
		/// The bucket number.
		/// </value>
		public int BucketNumber { get; set; }

		/// <summary>
		/// Gets or sets the average latency.
		/// </summary>
		/// <value>
		/// The average latency.
		/// </value>
		public float AverageLatency { get; set; }

		/// <summary>
		/// Gets or sets the average latency connector.
		/// </summary>
		/// <value>
		/// The average latency connector.
		/// </value>
		public float AverageLatencyConnector { get; set; }

		/// <summary>
		/// Gets or sets the latency minimum.
		/// </summary>
		/// <value>
		/// The latency minimum.
		/// </value>
		public float LatencyMinimum { get; set; }
		/// <summary>
		/// Gets or sets the latency maximum.
		/// </summary>
		/// <value>
		/// The latency maximum.
		/// </value>
		public float LatencyMaximum { get; set; }
		/// <summary>
		/// Gets or sets the latency count.
		/// </summary>
		/// <value>
		/// The latency count.
		/// </value>
		public short LatencyCount { get; set; }
		/// <summary>
		/// Gets or sets the jitter.
		/// </summary>
		/// <value>
		/// The jitter.
		/// </value>
		public float Jitter { get; set; }

		/// <summary>
		/// Gets or sets the jitter connector.
		/// </summary>
		/// <value>
		/// The jitter connector.
		/// </value>
		public float JitterConnector { get; set; }
		/// <summary>
		/// Gets or sets the route bit mask.
		/// </summary>
		/// <value>
		/// The route bit mask.
		/// </value>
		public long RouteBitMask { get; set; }
		/// <summary>
		/// Gets or sets the length of the route.
		/// </summary>
		/// <value>
		/// The length of the route.
		/// </value>
		public short RouteLength { get; set; }
		/// <summary>
		/// Gets or sets the route host latencies.
		/// </summary>
		/// <value>
		/// The route host latencies.
		/// </value>
		public float[] RouteHostLatencies { get; set; }
		/// <summary>
		/// Gets or sets the route host lost count.
		/// </summary>
		/// <value>
		/// The route host lost count.
		/// </value>
		public short[] RouteHostLostCount { get; set; }
		/// <summary>
		/// Gets or sets the route host sent count.
		/// </summary>
		/// <value>
		/// The route host sent count.
		/// </value>
		public short[] RouteHostSentCount { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether [not participating].
		/// </summary>
		/// <value>
		///   <c>true</c> if [not participating]; otherwise, <c>false</c>.
		/// </value>
		public bool HasNotParticipating { get; set; }

		/// <summary>
		/// Gets or sets the lost packet count, approximately.
		/// </summary>
		/// <value>The lost packet count.</value>
		public short LostPacketCount { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance has lost packets.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has lost packets; otherwise, <c>false</c>.
		/// </value>
		public bool HasLostPackets => this.LostPacketCount > 0;

		/// <summary>
		/// Gets a value indicating whether this instance has data.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance has data; otherwise, <c>false</c>.
		/// </value>
		public bool HasData => this.LatencyCount > 0 && !this.HasNotParticipating;

		/// <summary>
		/// Gets the lost packet pc.
		/// </summary>
		public float LostPacketPc
			=> this.LatencyCount == 0
				? (this.LostPacketCount > 0 ? 100 : 0)
				: 100f*(this.LostPacketCount/(float)this.LatencyCount);


		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void NavigateCondition()
		{
			this.captionInstance = false;
			this.Jitter = 0;
			// NaN marks values not yet measured, keeping them apart from a real zero.
			this.JitterConnector = float.NaN;
			this.RouteBitMask = 0;
			// Route arrays are replaced with fresh zero-length ones, so readers never find them
			// null after a clear.
			this.RouteHostLatencies = ActivatorContext.NavigateCondition(0);
			this.RouteHostLostCount = IconLayout.NavigateCondition(0);
			this.RouteHostSentCount = IconLayout.NavigateCondition(0);
			this.RouteLength = 0;
			// AverageLatency starts at a fixed constant, not NaN, unlike the other latency fields.
			this.AverageLatency = LatencyValue.NotMeasured;
			this.LatencyMinimum = float.NaN;
			this.LatencyMaximum = float.NaN;
			this.AverageLatencyConnector = float.NaN;
			// HasData is false after this until LatencyCount is raised again.
			this.HasNotParticipating = false;
			this.LostPacketCount = 0;
			// With LatencyCount at zero, LostPacketPc is 100 if any loss is recorded and 0
			// otherwise, avoiding a division by zero. For example 3 lost of 12 gives 25.
			this.LatencyCount = 0;
		}
	}
}
