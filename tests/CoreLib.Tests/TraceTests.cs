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
    /// <summary>
    /// A collector tracing loopback targets through the engine, the probe scheduler and the Jint
    /// packet generator; the script answers each probe as a loopback network would.
    /// </summary>
    public class TraceTests
    {
        private const string PingType = "JavascriptTest";

        // Hop 1 answers from 127.0.0.1; later hops and the target probe from the target itself.
        private const string LoopbackScript = @"
function GetEventListAndStart() { return []; }
function PacketResultReceived(p) {
    p.SetSentNow();
    p.SetReplyAddress(p.Hop == 1 && !p.IsTargetProbe ? p.TargetAddress.Parse('127.0.0.1') : p.TargetAddress);
    p.SetLatency(0.25);
    cs_PacketRequestCompleted(p);
}";

        // Hop 1 never answers; the target answers from hop 2 on.
        private const string SilentFirstHopScript = @"
function GetEventListAndStart() { return []; }
function PacketResultReceived(p) {
    p.SetSentNow();
    if (p.Hop == 1 && !p.IsTargetProbe) {
        p.SetDidTimeout();
    } else {
        p.SetReplyAddress(p.TargetAddress);
        p.SetLatency(0.5);
    }
    cs_PacketRequestCompleted(p);
}";

        private const string SilentScript = @"
function GetEventListAndStart() { return []; }
function PacketResultReceived(p) {
    p.SetSentNow();
    p.SetDidTimeout();
    cs_PacketRequestCompleted(p);
}";

        private static ViewInvoker NewCollector(BitmapProvider scheduler, string script, string target)
        {
            var generator = new JavascriptPacketGen { GetEngineJavascriptCode = () => script };
            scheduler.SetGenerator(PingType, generator);
            var settings = new CollectorSettings { PingTypeID = PingType, Timeout = TimeSpan.FromSeconds(1), PacketSize = 56 };
            var collector = new ViewInvoker(id => settings, scheduler, null, CollectorMode.Local, null, 0L);
            collector.TraceInterval = TimeSpan.FromMilliseconds(200);
            collector.SetConfiguration("test");
            collector.ResolveStream(target, IPAddress.Parse(target), "");
            return collector;
        }

        private static void WaitForSamples(ViewInvoker collector, int count)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (collector.Entities.SampleSets.ShowStore.Count(s => s.IsComplete) < count && DateTime.UtcNow < deadline)
                Thread.Sleep(50);
        }

        [Fact]
        public void TraceToLoopbackBuildsRouteAndSampleSeries()
        {
            var scheduler = new BitmapProvider(null, null);
            var collector = NewCollector(scheduler, LoopbackScript, "127.0.0.2");
            int hopEvents = 0;
            collector.GetHostEvents(collector.TargetHost.HostID).TraceHop += e => Interlocked.Increment(ref hopEvents);

            Assert.Equal(CollectorStatus.Running, collector.Start());
            WaitForSamples(collector, 3);
            collector.Close(false);
            scheduler.Join();

            var samples = collector.Entities.SampleSets.ShowStore.Where(s => s.IsComplete).ToList();
            Assert.True(samples.Count >= 3);
            var route = samples.Last().NavigateCondition;
            Assert.Equal(2, route.Hosts.Count);
            Assert.Equal(IPAddress.Parse("127.0.0.1"), route.Hosts[1].IPAddress);
            Assert.Same(collector.TargetHost, route.Hosts[2]);
            Assert.Single(collector.Entities.Routes.AllocateSolution);
            Assert.All(samples, s => Assert.Equal(0.25f, s.HostLatencies[2]));
            Assert.True(samples.Select(s => s.TraceDatime).Distinct().Count() == samples.Count);
            Assert.True(hopEvents > 0);
        }

        [Fact]
        public void TargetThatNeverAnswersIsRecordedAsLost()
        {
            var scheduler = new BitmapProvider(null, null);
            var collector = NewCollector(scheduler, SilentScript, "127.0.0.1");

            collector.Start();
            WaitForSamples(collector, 1);
            collector.Close(false);
            scheduler.Join();

            var sample = collector.Entities.SampleSets.ShowStore.First(s => s.IsComplete);
            Assert.Single(sample.NavigateCondition.Hosts);
            Assert.Same(collector.TargetHost, sample.NavigateCondition.Hosts[1]);
            Assert.Equal(LatencyValue.Lost, sample.HostLatencies[1]);
        }

        [Fact]
        public void HopWithoutAnswerHoldsTheEmptyHostAndALostLatency()
        {
            var scheduler = new BitmapProvider(null, null);
            var collector = NewCollector(scheduler, SilentFirstHopScript, "127.0.0.1");

            collector.Start();
            WaitForSamples(collector, 1);
            collector.Close(false);
            scheduler.Join();

            var sample = collector.Entities.SampleSets.ShowStore.First(s => s.IsComplete);
            Assert.Same(collector.Hosts.EmptyHost, sample.NavigateCondition.Hosts[1]);
            Assert.Same(collector.TargetHost, sample.NavigateCondition.Hosts[2]);
            Assert.Equal(LatencyValue.Lost, sample.HostLatencies[1]);
            Assert.Equal(0.5f, sample.HostLatencies[2]);
        }

        [Fact]
        public void ClosedCollectorCannotBeStartedAgain()
        {
            var scheduler = new BitmapProvider(null, null);
            var collector = NewCollector(scheduler, SilentScript, "127.0.0.1");

            Assert.Equal(CollectorStatus.Closed, collector.Close(false));
            Assert.Equal(CollectorStatus.Closed, collector.Start());
        }

        [Fact]
        public void TraceStatsCountLostProbesAsPacketsButNotInTheLatencies()
        {
            var scheduler = new BitmapProvider(null, null);
            var collector = NewCollector(scheduler, SilentFirstHopScript, "127.0.0.1");

            collector.Start();
            WaitForSamples(collector, 2);
            collector.Close(false);
            scheduler.Join();

            int samples = collector.Entities.SampleSets.ShowStore.Count(s => s.IsComplete);
            var stats = collector.GetTraceStats(DateTime.MinValue, DateTime.MaxValue, new SolutionConverter(true).CleanComponent());
            var silentHop = stats.Stats.Single(s => s.HostID == collector.Hosts.EmptyHost.HostID);
            var target = stats.Stats.Single(s => s.HostID == collector.TargetHost.HostID);
            Assert.Equal(samples, silentHop.GetValue(silentHop.StatDefs.LostPacketCount));
            Assert.True(float.IsNaN(silentHop.GetValue(silentHop.StatDefs.Average)));
            Assert.Equal(samples, target.GetValue(target.StatDefs.TotalPacketCount));
            Assert.Equal(0, target.GetValue(target.StatDefs.LostPacketCount));
            Assert.Equal(0.5f, target.GetValue(target.StatDefs.Average));
            Assert.Equal((ushort)2, target.GetValue(target.StatDefs.HostHopNumber));
        }

        [Fact]
        public void CollectorLoadedFromAFileDoesNotStartBeforeItsImport()
        {
            var scheduler = new BitmapProvider(null, null);
            var collector = NewCollector(scheduler, SilentScript, "127.0.0.1");
            collector.RequiresImportToStart = true;

            Assert.Throws<RequiresImportToStartException>(() => collector.Start());
            Assert.Equal(CollectorStatus.Uninitialized, collector.GetStatus());
            collector.Close(false);
        }
    }
}
