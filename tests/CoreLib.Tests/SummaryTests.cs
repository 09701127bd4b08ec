using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using CoreLib;
using Newtonsoft.Json.Linq;
using Remoting;
using Seldevel.Controller;
using Seldevel.Licensing;
using Seldevel.Model;
using Seldevel.Settings;
using Xunit;

namespace CoreLib.Tests
{
    /// <summary>
    /// Summaries a client gathers over the transport from the ping server, shown by the summary
    /// view model, and the hop-grid columns of its rows.
    /// </summary>
    [Collection("PingServer")]
    public class SummaryTests : IDisposable
    {
        class TestProfile : QueueLayout
        {
            public string Folder;
            public MenuItemService AboutInfo => new MenuItemService("1.0", "test", DateTime.UtcNow);
            public string AppDataFolder => Folder;
            public string NavigateCondition => Folder;
            public Seldevel.Common.ProductOS ProductOS => Seldevel.Common.ProductOS.NotSpecified;
            public string UpdateOutline => Folder;
            public string AllocateSolution => "machine";
            public Pp2Platform PP2Platform => default(Pp2Platform);
        }

        readonly string folder = Path.Combine(Path.GetTempPath(), "summary-" + Guid.NewGuid().ToString("N"));
        readonly TcpServerTransport transport;
        readonly NetworkEventArgs server;
        readonly NodeEditor storage;
        readonly TcpClientTransport client;

        public SummaryTests()
        {
            Seldevel.Common.RemoteHelper.Init(ConstructType.ServerAndClient);
            Directory.CreateDirectory(folder);
            StubLoader.UpdateOutline(new TestProfile { Folder = folder });
            transport = new TcpServerTransport(0);
            transport.Start();
            var settings = new SettingStorage(folder, null);
            settings.EnsureDefaultSettingsCreated(LicenseStatusMode.Professional);
            // Session storage as the start joins it: a trace's target is resolved once its session is stored.
            storage = NodeEditor.PrintMemory<SQLitePCL.SQLite3Provider_e_sqlite3>(() => settings.GetServerSettings().FlexStoragePeriod, folder, false, null, ex => { });
            server = new NetworkEventArgs(StubLoader.ProductInfo, transport, settings, storage, () => { });
            client = new TcpClientTransport(transport.Port);
        }

        public void Dispose()
        {
            client.Dispose();
            server.Dispose();
            storage.Dispose();
            transport.Dispose();
            Directory.Delete(folder, true);
        }

        AssistantStack SummaryModel(out ISummary summary)
        {
            summary = new Remotable(server.ContractID, client).DoRemoteFunction<ISummary>(nameof(NetworkEventArgs.CreateNewSummary), "summary");
            var columns = OptionsInfo.CreateAddins(StreamList.uriPosition, LicenseStatusMode.Professional, false, new SolutionConverter(server.GetAllHostStatDefs().Result));
            var model = new AssistantStack(server, summary, DisplaySettings.GetDefaults(), new GeneralSettings(), columns, LicenseStatusMode.Professional);
            model.Records.TimeGraphPeriod = TimeSpan.FromMinutes(5);
            model.Records.IsLiveScrolling = true;
            return model;
        }

        static bool WaitFor(Func<bool> done)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (!done() && DateTime.UtcNow < deadline)
                Thread.Sleep(100);
            return done();
        }

        [Fact]
        public void ClientSummaryShowsHostsOfTwoTracesWithTheirStatisticsAndRemovesOne()
        {
            var model = SummaryModel(out var summary);
            foreach (var target in new[] { "127.0.0.1", "127.0.0.2" })
            {
                var collector = server.GetCollectorByID(server.CreateNewTrace(target, IPAddress.Parse(target), target, string.Empty, TimeSpan.FromMilliseconds(200), null, true));
                Assert.True(WaitFor(() => collector.TargetHost != null));
                Assert.NotNull(model.RemoveClient(collector.CollectorID, collector.TargetHost.HostID).Result);
            }

            Assert.True(WaitFor(() => { model.TestMemory(); return model.BatchBuildServer().All(row => row.collectorEvaluator.TotalPacketCount > 0); }));
            Assert.Equal(2, summary.Hosts.Count);
            Assert.All(model.BatchBuildServer(), row => Assert.False(float.IsNaN(row.collectorEvaluator.Average)));

            model.QuoteTemplate(model.BatchBuildServer()[1]);
            Assert.True(WaitFor(() => model.BatchBuildServer().Count == 1));
            Assert.Single(summary.Hosts);
        }

        [Fact]
        public void HostOfAnUnknownTraceGetsNoRowAndStaysOutOfTheSummary()
        {
            var model = SummaryModel(out var summary);

            Assert.Null(model.RemoveClient("no such trace", 1).Result);
            Assert.Empty(model.BatchBuildServer());
            Assert.Empty(summary.Hosts);
        }

        [Fact]
        public void CustomColumnShowsTheScriptedStatComputedFromTheHostStats()
        {
            var script = "function CalculateValue(f) { return Average * 2 + Maximum; }";
            var statDefs = new SolutionConverter(true);
            var scripted = new EditorProvider(JObject.FromObject(new { Name = "Score", StatsNeeded = new[] { "Average", "Maximum" }, DefaultValue = script }));
            statDefs.Add(scripted);
            var stat = new QueueManager(1, DeviceInvoker.captionInstance, statDefs);
            stat.SetValue(statDefs.Average, 10f);
            stat.SetValue(statDefs.Maximum, 5f);
            stat.SetValue(scripted, scripted.AllocateSolution(stat));

            var definition = new JObject { [StubToken.NavigateCondition(2339)] = "Score", [StubToken.NavigateCondition(70249)] = script };
            OptionsInfo.Reload(() => OptionsInfo.AddFunction(new FunctionTable(definition)));
            var columns = OptionsInfo.CreateAddins(StreamList.uriPosition, LicenseStatusMode.Professional, false, statDefs);
            OptionsInfo.ClearFunctions();
            var row = new RegistryResolver(1);
            row.ExtractTemplate(stat);

            Assert.Equal("25", columns.FindByName("Score").UpdateOutline(row));
        }
    }
}
