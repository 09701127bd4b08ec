using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using CoreLib;
using Newtonsoft.Json;
using Remoting;
using Seldevel.ExceptionManagement;
using Xunit;

namespace CoreLib.Tests
{
    public class ExceptionLogTests : IDisposable
    {
        readonly string dataFolder = Path.Combine(Path.GetTempPath(), "exlog-" + Guid.NewGuid().ToString("N"));
        readonly string logPath;
        readonly ControlTable log;

        public ExceptionLogTests()
        {
            Directory.CreateDirectory(dataFolder);
            logPath = Path.Combine(dataFolder, "ExceptionLog.json");
            log = new ControlTable(logPath, path => { });
        }

        public void Dispose()
        {
            log.Dispose();
            Thread.Sleep(100);
            try
            {
                Directory.Delete(dataFolder, true);
            }
            catch (IOException)
            {
            }
        }

        static Exception Thrown(string message)
        {
            try
            {
                throw new InvalidOperationException(message);
            }
            catch (Exception e)
            {
                return e;
            }
        }

        List<ExceptionBundle> ReadBack(long lastCloudId)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            List<ExceptionBundle> bundles;
            while (!(bundles = log.CleanComponent(lastCloudId).ToList()).Any() && DateTime.UtcNow < deadline)
                Thread.Sleep(20);
            return bundles;
        }

        ExceptionLogState ReadState()
        {
            try
            {
                return JsonConvert.DeserializeObject<ExceptionLogState>(File.ReadAllText(logPath));
            }
            catch (IOException)
            {
                // The log's worker holds the file while it writes.
                return null;
            }
        }

        [Fact]
        public void PostedExceptionIsWrittenToTheLogAndReadBack()
        {
            log.NavigateCondition(new ExceptionBundle(Thrown("trace to target failed")));

            var bundle = Assert.Single(ReadBack(-1));
            Assert.Equal(typeof(InvalidOperationException).FullName, bundle.ExceptionType);
            Assert.Equal("trace to target failed", bundle.DisplayMessage);
        }

        [Fact]
        public void SameStackTraceIsKeptOnceWithEveryOccurrence()
        {
            log.UpdateOutline(new ExceptionBundle(Thrown("first")));
            log.UpdateOutline(new ExceptionBundle(Thrown("second")));
            log.UpdateOutline(new ExceptionBundle(new InvalidOperationException("never thrown")) { CloudID = 7 });

            var state = JsonConvert.DeserializeObject<ExceptionLogState>(File.ReadAllText(logPath));
            Assert.Equal(new[] { "second", "never thrown" }, state.Bundles.Select(b => b.DisplayMessage));
            Assert.Equal(new[] { 2, 1 }, state.Occurrences.Select(o => o.OccurrenceTimestamps.Count));
            // Only bundles above the given cloud ID are read back.
            Assert.Equal("never thrown", Assert.Single(log.CleanComponent(0)).DisplayMessage);
        }

        [Fact]
        public void SupportZipHoldsTheLogAndDiagnosticsAndEmptiesTheLogAfterSending()
        {
            log.UpdateOutline(new ExceptionBundle(Thrown("for support")));
            var diagnosticsPath = Path.Combine(dataFolder, "diagnostics.txt");
            File.WriteAllText(diagnosticsPath, "Controller CollectorCount: 0  RunningCollectorCount: 0");

            var support = log.AllocateSolution(new[] { new OutlineResolver("diagnostics.txt", diagnosticsPath) });

            using (var zip = new ZipArchive(new System.IO.MemoryStream(support.ZipData)))
            {
                Assert.Equal(new[] { "diagnostics.txt", "ExceptionLog.json" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n));
                using (var reader = new StreamReader(zip.GetEntry("ExceptionLog.json").Open()))
                    Assert.Contains("for support", reader.ReadToEnd());
            }
            support.NavigateCondition();
            Assert.Equal(0, new FileInfo(logPath).Length);
            Assert.True(new FileInfo(diagnosticsPath).Length > 0);
        }

        [Fact]
        public void BundleFromJsonKeepsTypeAndMessage()
        {
            var json = new ExceptionBundle(Thrown("remote failure")).ToJson(Formatting.None);

            var ex = new OptionsContext("Sentinel Exception", json);

            Assert.Equal("remote failure", ex.Message);
            Assert.True(ex.NavigateCondition<InvalidOperationException>());
            Assert.False(ex.NavigateCondition<Exception>());
        }

        [Fact]
        public void UnreadableBundleJsonStillGivesABundle()
        {
            var ex = new OptionsContext("Sentinel Exception", "{not json");

            Assert.Equal(typeof(Exception).FullName, ex.Bundle.ExceptionType);
        }

        [Fact]
        public void BundlesAClientForwardsReachTheLogAndARepeatIsAnotherOccurrence()
        {
            Seldevel.Common.RemoteHelper.Init(ConstructType.ServerAndClient);
            var server = new TcpServerTransport(0);
            server.Start();
            using (server)
            using (var client = new TcpClientTransport(server.Port))
            {
                // As the start joins them: the boundary service's bundles go to the log.
                var service = new MenuManager(server);
                service.StrandedServerException += log.NavigateCondition;
                var proxy = new Remotable(service.ContractID, client);

                proxy.DoRemoteFunction("NavigateCondition", new ExceptionBundle(Thrown("support ticket")));
                proxy.DoRemoteFunction("NavigateCondition", new ExceptionBundle(Thrown("support ticket")));

                var deadline = DateTime.UtcNow.AddSeconds(10);
                ExceptionLogState state;
                while ((state = ReadState())?.Occurrences.Sum(o => o.OccurrenceTimestamps.Count) != 2 && DateTime.UtcNow < deadline)
                    Thread.Sleep(20);
                var bundle = Assert.Single(state.Bundles);
                Assert.True(bundle.WasServiceBoundaryException);
                Assert.Equal(2, Assert.Single(state.Occurrences).OccurrenceTimestamps.Count);
            }
        }

        [Fact]
        public void BoundaryServiceIsReachedThroughStoreContextOverLoopback()
        {
            var server = new TcpServerTransport(0);
            server.Start();
            using (server)
            using (var client = new TcpClientTransport(server.Port))
            {
                var service = new MenuManager(server);
                var logged = new List<ExceptionBundle>();
                service.StrandedServerException += logged.Add;
                var proxy = new StoreContext(service.ContractID, client);

                // The proxy finds the registered service (an unknown contract gives
                // ServiceNotFoundException); the event's name is a hidden string here, so the
                // service has no event by that name.
                var refused = Assert.Throws<RemoteException>(() => proxy.StrandedServerException += b => { });
                Assert.StartsWith(typeof(MissingMemberException).FullName + ",", refused.RemoteType);

                service.NavigateCondition(new ExceptionBundle(Thrown("stranded")));
                Assert.True(Assert.Single(logged).WasServiceBoundaryException);
            }
        }
    }
}
