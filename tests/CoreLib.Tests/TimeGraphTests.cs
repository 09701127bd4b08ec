using System;
using System.Linq;
using System.Net;
using System.Threading;
using CoreLib;
using Seldevel.Controller;
using Seldevel.PacketGenerator;
using Xunit;

namespace CoreLib.Tests
{
    public class TimeGraphTests
    {
        static readonly long Minute = TimeSpan.FromMinutes(1).Ticks;
        static readonly DateTime T0 = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void BucketCountsLostAndSkippedSamplesApartFromLatencyStats()
        {
            var bucket = new DeviceAttribute();
            bucket.RegisterPackage(10f);
            bucket.RegisterPackage(LatencyValue.Lost);
            bucket.RegisterPackage(30f);
            bucket.RegisterPackage(20f);

            Assert.Equal(3, bucket.LatencyCount);
            Assert.Equal(1, bucket.LostPacketCount);
            Assert.Equal(20f, bucket.AverageLatency, 3);
            Assert.Equal(10f, bucket.LatencyMinimum);
            Assert.Equal(30f, bucket.LatencyMaximum);
            Assert.Equal(25f, bucket.LostPacketPc);
            Assert.True(bucket.HasData);

            bucket.RegisterPackage(LatencyValue.Skipped);
            Assert.Equal(3, bucket.LatencyCount);
            Assert.False(bucket.HasData);
        }

        [Fact]
        public void EmptyCacheLoadsTheRequestPaddedByAFifthOnEachSide()
        {
            var cache = new MenuOptions();
            var range = cache.UpdateOutline(TimeSpan.FromMinutes(10), 100, false, false,
                T0, T0.AddMinutes(10), T0.AddHours(-1), T0.AddHours(1), Minute);

            Assert.Equal(T0.Ticks - 2 * Minute, range.Start);
            Assert.Equal(T0.AddMinutes(10).Ticks + 2 * Minute, range.End);
        }

        [Fact]
        public void CachedDataLoadsOnlyTheMissingLeftSplitOrNothing()
        {
            var period = TimeSpan.FromMinutes(10);
            var cache = new MenuOptions { ViewPeriod = period, PlotPointCount = 100 };
            for (int i = 0; i <= 10; i++)
            {
                cache.captionInstance.Add(T0.AddMinutes(i).Ticks, new DeviceAttribute());
            }

            var left = cache.UpdateOutline(period, 100, false, false,
                T0.AddMinutes(-5), T0.AddMinutes(5), T0.AddHours(-1), T0.AddHours(1), Minute);
            Assert.Equal(T0.AddMinutes(-5).Ticks - 2 * Minute, left.Start);
            Assert.Equal(T0.Ticks, left.End);

            var none = cache.UpdateOutline(period, 100, false, false,
                T0.AddMinutes(2), T0.AddMinutes(8), T0.AddHours(-1), T0.AddHours(1), Minute);
            Assert.True(none.UpdateOutline());
        }

        [Fact]
        public void HostSamplesAreBucketedByPeriodSlot()
        {
            // Every probe of the loopback script answers in 12.3456 ms.
            var scheduler = new BitmapProvider(null, null);
            scheduler.SetGenerator("BucketTest", new JavascriptPacketGen { GetEngineJavascriptCode = () => @"
function GetEventListAndStart() { return []; }
function PacketResultReceived(p) {
    p.SetSentNow();
    p.SetReplyAddress(p.TargetAddress);
    p.SetLatency(12.3456);
    cs_PacketRequestCompleted(p);
}" });
            var settings = new CollectorSettings { PingTypeID = "BucketTest", Timeout = TimeSpan.FromSeconds(1), PacketSize = 56 };
            var collector = new ViewInvoker(id => settings, scheduler, null, CollectorMode.Local, null, 0L);
            collector.TraceInterval = TimeSpan.FromMilliseconds(100);
            collector.SetConfiguration("test");
            collector.ResolveStream("127.0.0.2", IPAddress.Parse("127.0.0.2"), "");
            collector.Start();
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (DateTime.UtcNow < deadline)
            {
                lock (collector.Entities)
                    if (collector.Entities.SampleSets.ShowStore.Count(s => s.IsComplete) >= 12)
                        break;
                Thread.Sleep(50);
            }
            collector.Close(false);
            scheduler.Join();
            var range = collector.GetDataTemporals();
            var complete = collector.Entities.SampleSets.ShowStore.Count(s => s.IsComplete);

            var buckets = collector.GetDataPointBuckets(collector.TargetHost.HostID, range.Start, range.End.AddSeconds(1), TimeSpan.TicksPerSecond, true).Points;

            // A last trace still incomplete at the close counts with the latency it has.
            Assert.InRange(buckets.Count, 2, complete);
            Assert.InRange(buckets.Sum(b => b.LatencyCount), complete, collector.Entities.SampleSets.ShowStore.Count);
            // Buckets come newest first; the newest may hold the trace in flight at the close, whose
            // latency is not measured yet.
            Assert.All(buckets.Skip(1), b => Assert.Equal(12.3456f, b.AverageLatency, 3));
            Assert.Equal(buckets.Count, buckets.Select(b => b.UnitNumber).Distinct().Count());
        }
    }
}
