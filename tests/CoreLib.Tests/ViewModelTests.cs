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
    /// The client view models over the ping server as the start joins it: the summary of hosts a
    /// client gathers over the transport, a trace tab, the time graph of a host, the hop-grid
    /// columns and the screenshot image.
    /// </summary>
    [Collection("PingServer")]
    public class ViewModelTests : IDisposable
    {

        readonly string folder = Path.Combine(Path.GetTempPath(), "summary-" + Guid.NewGuid().ToString("N"));
        readonly TcpServerTransport transport;
        readonly NetworkEventArgs server;
        readonly NodeEditor storage;
        readonly TcpClientTransport client;
        readonly LineInfo licence;

        public ViewModelTests()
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
            licence = new LineInfo(new LicenseStateStore(Path.Combine(folder, "licence")));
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

        static bool TracedASecond(ICollector collector)
        {
            var range = collector.GetDataTemporals();
            return range.End > DateTime.MinValue && range.End - range.Start > TimeSpan.FromSeconds(1);
        }

        DiskEventArgs TraceTab(out string collectorID)
        {
            var columns = OptionsInfo.CreateAddins(StreamList.uriPosition, licence.GetCurrent().EffectiveMode, false, new SolutionConverter(server.GetAllHostStatDefs().Result));
            var tab = new DiskEventArgs(server, licence, DisplaySettings.GetDefaults(), new GeneralSettings(), columns, (action, timeout) => action());
            collectorID = server.CreateNewTrace("127.0.0.1", IPAddress.Loopback, "localhost", string.Empty, TimeSpan.FromMilliseconds(200), null, false);
            return tab;
        }

        [Fact]
        public void TraceTabStartsAndPausesItsCollectorOverTheTransportAndExportsCsv()
        {
            var tab = TraceTab(out var collectorID);
            tab.DeployGroup(new Remotable(server.ContractID, client).DoRemoteFunction<ICollector>(nameof(NetworkEventArgs.GetCollectorByID), collectorID));

            tab.AttachConnection();
            Assert.Equal(CollectorStatus.Running, tab.Status);
            Assert.True(WaitFor(() => server.GetCollectorByID(collectorID).GetDataTemporals().End > DateTime.MinValue));
            tab.RemoveMemory();
            Assert.Equal(CollectorStatus.Paused, tab.Status);

            var csv = new System.IO.MemoryStream();
            tab.DeployMenuItem(csv, true, "yyyy-MM-dd HH:mm:ss", 0, 0);
            Assert.True(System.Text.Encoding.UTF8.GetString(csv.ToArray()).Split('\n', StringSplitOptions.RemoveEmptyEntries).Length > 1);
        }

        [Fact]
        public void TimeGraphOfAHostGivesBucketsAndALatencyScale()
        {
            var tab = TraceTab(out var collectorID);
            var collector = server.GetCollectorByID(collectorID);
            tab.DeployGroup(collector);
            tab.AttachConnection();
            Assert.True(WaitFor(() => TracedASecond(collector)));
            tab.RemoveMemory();

            var graph = tab.ShowMemory(tab.TargetHost);
            var range = tab.BatchBuildBuilder();
            graph.OldestPossibleTime = range.Start;
            graph.MostRecentTime = range.End;
            graph.PlotPointCount = 20;
            graph.ViewPeriod = range.End - range.Start;
            graph.ViewRightTime = range.End;
            graph.ShowStore(true);

            Assert.Contains(graph.TestFile(), point => point.HasData);
            Assert.True(graph.MaxLatency > 0);
            Assert.NotEmpty(graph.ListToolbox(DisplaySettings.GetDefaults(), 300).LatencyHeights);
        }

        [Fact]
        public void ScreenshotImageOfATraceIsWrittenToAFile()
        {
            var collectorID = server.CreateNewTrace("127.0.0.1", IPAddress.Loopback, "localhost", string.Empty, TimeSpan.FromMilliseconds(200), null, true);
            var collector = server.GetCollectorByID(collectorID);
            Assert.True(WaitFor(() => TracedASecond(collector)));
            var file = Path.Combine(folder, "trace.png");

            var canvas = new Seldevel.Alerts.Actions.SaveImage { CreatePlatformCanvas = size => new NGraphics.ImageCanvas(size) }
                .GetScreenshot(TimeSpan.FromMinutes(1), 400, 150, server, licence, collector, collector.TargetHost, true, true, file);
            using (var stream = File.Create(file))
                canvas.GetImage().SaveAsPng(stream);

            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file).Take(4).ToArray());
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
