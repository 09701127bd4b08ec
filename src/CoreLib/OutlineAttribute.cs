using System;
using Seldevel.Model;

namespace CoreLib
{
    /// <summary>
    /// One hop result of a trace, handed to the collector's hop subscribers.
    /// </summary>
    public class OutlineAttribute : ITraceEventArgs
    {
        public OutlineAttribute(string collectorID, int hostID, DateTime traceDate)
        {
            CollectorID = collectorID;
            HostID = hostID;
            TraceDate = traceDate;
        }

        public string CollectorID { get; set; }
        public int HostID { get; set; }
        public DateTime TraceDate { get; set; }
        public ushort HopNumber { get; set; }
        public TimeSpan TraceInterval { get; set; }
        public bool TraceComplete { get; set; }
        public float Latency { get; set; }
        public long TraceNumber { get; set; }
        public int[] RouteHosts { get; set; }
    }
}
