using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using CoreLib;
using Seldevel.Controller;
using Seldevel.ImportExport;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Xunit;

namespace CoreLib.Tests
{
    /// <summary>
    /// A loopback trace written to .pp2 by StubConverter and read into a new collector by
    /// SolutionSet, as the ping server's SavePP2 and LoadPP2 do.
    /// </summary>
    public class ExportImportRoundTripTests
    {
        private const string PingType = "JavascriptExportTest";

        // Hop 1 answers from 127.0.0.1, the target from itself; 12.3456 ms keeps a fraction.
        private const string LoopbackScript = @"
function GetEventListAndStart() { return []; }
function PacketResultReceived(p) {
    p.SetSentNow();
    p.SetReplyAddress(p.Hop == 1 && !p.IsTargetProbe ? p.TargetAddress.Parse('127.0.0.1') : p.TargetAddress);
    p.SetLatency(12.3456);
    cs_PacketRequestCompleted(p);
}";

        private static ViewInvoker TracedCollector(BitmapProvider scheduler)
        {
            scheduler.SetGenerator(PingType, new JavascriptPacketGen { GetEngineJavascriptCode = () => LoopbackScript });
            var settings = new CollectorSettings { PingTypeID = PingType, Timeout = TimeSpan.FromSeconds(1), PacketSize = 56 };
            var collector = new ViewInvoker(id => settings, scheduler, null, CollectorMode.Local, null, 0L);
            collector.TraceInterval = TimeSpan.FromMilliseconds(200);
            collector.SetConfiguration("test");
            collector.ResolveStream("127.0.0.2", IPAddress.Parse("127.0.0.2"), "");
            collector.Start();
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (collector.Entities.SampleSets.ShowStore.Count(s => s.IsComplete) < 3 && DateTime.UtcNow < deadline)
                Thread.Sleep(50);
            collector.Close(false);
            scheduler.Join();
            return collector;
        }

        private static byte[] Export(ViewInvoker collector, string hash)
        {
            using (var ms = new System.IO.MemoryStream())
            {
                StubConverter.NavigateCondition(collector, ms, hash, Pp2Platform.Linux, "Linux", "1", -1);
                return ms.ToArray();
            }
        }

        private static ViewInvoker Load(BitmapProvider scheduler, byte[] pp2, string password)
        {
            var collector = new ViewInvoker(id => null, scheduler, null, CollectorMode.Local, null, 0L);
            using (var ms = new System.IO.MemoryStream(pp2))
            {
                SolutionSet.EnableDirectory(collector, ms, new ProgressInfo(null), password);
            }
            return collector;
        }

        [Fact]
        public void ExportedTraceLoadsBackWithSameRouteAndSamples()
        {
            var scheduler = new BitmapProvider(null, null);
            var source = TracedCollector(scheduler);
            var loaded = Load(scheduler, Export(source, null), null);

            var expected = source.Entities.SampleSets.ShowStore.Where(s => s.IsComplete).ToList();
            var actual = loaded.Entities.SampleSets.ShowStore.ToList();
            Assert.Equal(expected.Count, actual.Count);
            Assert.Equal(IPAddress.Parse("127.0.0.2"), loaded.Hosts.TargetHost.IPAddress);
            for (int i = 0; i < expected.Count; i++)
            {
                Assert.True(Math.Abs((expected[i].TraceDatime - actual[i].TraceDatime).TotalMilliseconds) < 1);
                Assert.Equal(expected[i].NavigateCondition.Hosts.Keys, actual[i].NavigateCondition.Hosts.Keys);
                foreach (ushort hop in expected[i].NavigateCondition.Hosts.Keys)
                {
                    Assert.Equal(expected[i].NavigateCondition.Hosts[hop].IPAddress, actual[i].NavigateCondition.Hosts[hop].IPAddress);
                    Assert.Equal(expected[i].HostLatencies[hop], actual[i].HostLatencies[hop], 3);
                }
            }
        }

        [Fact]
        public void FileSavedUnderOneMachineIdRefusesAnother()
        {
            var scheduler = new BitmapProvider(null, null);
            byte[] pp2 = Export(TracedCollector(scheduler), "machine-a");

            var ex = Assert.Throws<CrcValidationFailedException>(() => Load(scheduler, pp2, "machine-b"));
            Assert.True(ex.HasCrc);
            Assert.NotEmpty(Load(scheduler, pp2, "machine-a").Entities.SampleSets.ShowStore);
        }
    }
}
