using System;

namespace Seldevel.Model
{
    /// <summary>
    /// One hop result of a trace, raised by the engine after a reply was recorded.
    /// </summary>
    public interface ITraceEventArgs
    {
        string CollectorID { get; }
        int HostID { get; }
        DateTime TraceDate { get; }
        ushort HopNumber { get; }
        TimeSpan TraceInterval { get; }
        bool TraceComplete { get; }
        float Latency { get; }
        long TraceNumber { get; }
        int[] RouteHosts { get; }
    }

    public interface INextTraceStartedEventArgs
    {
        DateTime TraceDatime { get; set; }
        TimeSpan TraceInterval { get; set; }
        string CollectorID { get; set; }
        int TraceNumber { get; set; }
    }
}
