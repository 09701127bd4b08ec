using System;

namespace CoreLib
{
    /// <summary>
    /// One host-view data point: latency and loss for a host at one time (OutlineType is the
    /// stored form).
    /// </summary>
    public interface MethodToken
    {
        bool HasNonParticipating { get; set; }
        bool HasStartStop { get; set; }
        float Jitter { get; set; }
        float LatencyAverage { get; set; }
        float LatencyMaximum { get; set; }
        float LatencyMinimum { get; set; }
        int LostCount { get; set; }
        int SentCount { get; set; }
        int HostDbID { get; set; }
        DateTime Timestamp { get; }
        long RouteBitMask { get; set; }
        short RouteLength { get; set; }
        int RouteID { get; set; }
    }
}
