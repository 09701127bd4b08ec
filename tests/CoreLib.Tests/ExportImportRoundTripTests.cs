using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CoreLib;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;
using Remoting;
using Seldevel.Controller;
using Seldevel.ImportExport;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;
using Seldevel.Settings;
using Xunit;

namespace CoreLib.Tests
{
    /// <summary>
    /// A loopback trace written to .pp2 by StubConverter and read into a new collector by
    /// SolutionSet, directly and through the ping server's SavePP2 and LoadPP2; and a workspace
    /// package saved by TreeNodeCollection and imported by ImportWorkspaceAdapter.
    /// </summary>
    [Collection("PingServer")]
    public class ExportImportRoundTripTests : IDisposable
    {

        private readonly string folder = Path.Combine(Path.GetTempPath(), "export-" + Guid.NewGuid().ToString("N"));
        private readonly System.Collections.Generic.List<IDisposable> parts = new System.Collections.Generic.List<IDisposable>();
        private LineInfo licence;

        public void Dispose()
        {
            for (int i = parts.Count - 1; i >= 0; i--)
                parts[i].Dispose();
            SqliteConnection.ClearAllPools();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// A ping server as the start joins it: settings, the SQLite session storage (or the
        /// in-memory agent when withStorage is off) and the licence.
        /// </summary>
        private NetworkEventArgs Server(bool withStorage)
        {
            ContractHelper.Init(ConstructType.ServerAndClient, new[] { typeof(NetworkEventArgs).Assembly });
            Directory.CreateDirectory(folder);
            StubLoader.UpdateOutline(new TestProfile { Folder = folder });
            var transport = new TcpServerTransport(0);
            transport.Start();
            parts.Add(transport);
            licence = licence ?? new LineInfo(new LicenseStateStore(Path.Combine(folder, "licence")));
            var settings = new SettingStorage(folder, null);
            settings.EnsureDefaultSettingsCreated(licence.GetCurrent().EffectiveMode);
            // The traces answer through the loopback script instead of ICMP sockets.
            lock (BitmapProvider.PacketGenerators)
            {
                if (!BitmapProvider.PacketGenerators.Any(g => g.ID == PingType))
                    BitmapProvider.PacketGenerators.Add(new PacketGenInfo(PingType, info => new ProcessCollection(), info => new JavascriptPacketGen { GetEngineJavascriptCode = () => LoopbackScript }));
            }
            settings.GetServerConfiguration().Engine.PingTypeID = PingType;
            DeploymentManager agent = new DeploymentSite();
            if (withStorage)
            {
                var storage = NodeEditor.PrintMemory<SQLitePCL.SQLite3Provider_e_sqlite3>(() => settings.GetServerSettings().FlexStoragePeriod, folder, false, null, null);
                parts.Add(storage);
                agent = storage;
            }
            var server = new NetworkEventArgs(StubLoader.ProductInfo, transport, settings, agent, () => { });
            parts.Add(server);
            server.GetCurrentLicense = () => (DatabaseScope)licence.GetCurrent();
            server.EffectiveMode = () => licence.GetCurrent().EffectiveMode;
            return server;
        }

        private static ViewInvoker Traced(NetworkEventArgs server, string address)
        {
            string id = server.CreateNewTrace(address, IPAddress.Parse(address), null, null, TimeSpan.FromMilliseconds(200), null, true);
            var collector = (ViewInvoker)server.GetCollectorByID(id);
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (collector.Entities.SampleSets.ShowStore.Count(s => s.IsComplete) < 3 && DateTime.UtcNow < deadline)
                Thread.Sleep(50);
            return collector;
        }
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
        public async Task PingServerLoadsItsExportAsNewCollectorWithSameRouteAndSamples()
        {
            var server = Server(true);
            var source = Traced(server, "127.0.0.2");

            byte[] pp2 = await server.SavePP2(source.CollectorID, default(DateTime), default(DateTime), -1, licence.GetCurrent());
            var loaded = (ViewInvoker)server.GetCollectorByID(server.LoadPP2(pp2, null, -1, false, null, null));

            Assert.NotEqual(source.CollectorID, loaded.CollectorID);
            Assert.Equal(IPAddress.Parse("127.0.0.2"), loaded.TargetHost.IPAddress);
            var actual = loaded.Entities.SampleSets.ShowStore.ToList();
            var expected = source.Entities.SampleSets.ShowStore.Where(s => s.IsComplete).Take(actual.Count).ToList();
            Assert.True(actual.Count >= 3);
            Assert.Equal(new[] { IPAddress.Loopback, IPAddress.Parse("127.0.0.2") }, actual[0].NavigateCondition.Hosts.Select(h => h.Value.IPAddress));
            for (int i = 0; i < actual.Count; i++)
            {
                Assert.True(Math.Abs((expected[i].TraceDatime - actual[i].TraceDatime).TotalMilliseconds) < 1);
                Assert.Equal(expected[i].NavigateCondition.Hosts.Select(h => h.Value.IPAddress), actual[i].NavigateCondition.Hosts.Select(h => h.Value.IPAddress));
            }
        }

        [Fact]
        public async Task WorkspaceOfTwoTracesSavedAsPackageImportsIntoNewSquad()
        {
            var server = Server(true);
            var squad = new Squad { Guid = Guid.NewGuid(), Description = "two traces" };
            var sessions = new[] { Traced(server, "127.0.0.2"), Traced(server, "127.0.0.3") };
            var layout = new JObject { ["Sessions"] = new JArray(sessions.Select(c => c.SessionID)) };
            string package = Path.Combine(folder, "workspace.zip");

            await TreeNodeCollection.NavigateCondition(server, squad, layout, package, licence.GetCurrent());

            // The package holds the workspace and one loadable .pp2 per session.
            using (var zip = new ZipFile(package))
            {
                Assert.Equal(3, TextFileSerializer.RegisterPackage(zip).Count());
                foreach (var session in sessions)
                {
                    var entry = TextFileSerializer.RegisterPackage(zip).Single(e => e.Name.StartsWith(session.SessionID));
                    var copy = Load(new BitmapProvider(null, null), TextFileSerializer.NavigateCondition(zip, entry), null);
                    Assert.Equal(session.TargetHost.IPAddress, copy.Hosts.TargetHost.IPAddress);
                    Assert.NotEmpty(copy.Entities.SampleSets.ShowStore);
                }
            }

            // Imported on a second server without session storage (the squad store's SQL is a
            // hidden string).
            var other = Server(false);
            var errors = new System.Collections.Generic.List<Exception>();
            var import = await ImportWorkspaceAdapter.DetermineImportType(other, package, false, errors.Add);
            var result = await import.ImportTask.Value;

            Assert.Empty(errors);
            Assert.NotEqual(squad.Guid, result.NewSquad.Guid);
            Assert.Same(result.NewSquad, other.GetRunningSquad());
            Assert.Equal("two traces", result.NewSquad.Description);
            Assert.Equal(result.NewSquad.Guid.ToString(), result.WorkspaceState.SquadGuid);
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
