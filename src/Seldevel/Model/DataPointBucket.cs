using System;
using System.Collections.Generic;

namespace Seldevel.Model
{
    /// <summary>
    /// One time-graph bucket of a hop: the samples of one period slot, counted back from the end
    /// of the requested range (UnitNumber), with their latency statistics.
    /// </summary>
    public interface IDataPointBucket : IDisposable
    {
        long Period { get; set; }
        bool IsStartTrace { get; set; }
        int UnitNumber { get; set; }
        float FirstLatency { get; set; }
        float LatencyMinimum { get; set; }
        float LatencyMaximum { get; set; }
        float AverageLatency { get; set; }
        float Jitter { get; set; }
        short LatencyCount { get; set; }
        short LostPacketCount { get; set; }
        float LostPacketPc { get; }
        bool HasNotParticipating { get; set; }
        bool FirstIsNotParticipating { get; }
        bool HasData { get; }
        int SampleSetIndexStart { get; set; }
        int SampleSetIndexEnd { get; set; }
        long RouteBitMask { get; set; }
        short RouteLength { get; set; }
        float[] RouteHostLatencies { get; set; }
        short[] RouteHostSentCount { get; set; }
        short[] RouteHostLostCount { get; set; }
    }

    /// <summary>
    /// The buckets ICollector.GetDataPointBuckets returns; disposing it disposes the buckets.
    /// </summary>
    public interface IDataPointBuckets : IDisposable
    {
        List<IDataPointBucket> Points { get; set; }
    }
}
