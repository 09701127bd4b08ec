using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using CoreLib;
using Remoting;
using Seldevel.Controller;
using Seldevel.ImportExport;
using Seldevel.Licensing;
using Seldevel.Persistence;
using Seldevel.Settings;
using Xunit;

// The parts keep process-wide state (data folder, product profile, settings store, SQLite pool), as
// the start joins them once; the test classes therefore run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CoreLib.Tests
{
    [Collection("PingServer")]
    public class PingServerTests : IDisposable
    {

        readonly string folder = Path.Combine(Path.GetTempPath(), "ping-" + Guid.NewGuid().ToString("N"));
        readonly TcpServerTransport transport;
        readonly LineInfo licence;
        readonly NetworkEventArgs server;

        public PingServerTests()
        {
            Seldevel.Common.RemoteHelper.Init(ConstructType.ServerAndClient);
            Directory.CreateDirectory(folder);
            StubLoader.UpdateOutline(new TestProfile { Folder = folder });
            transport = new TcpServerTransport(0);
            transport.Start();
            licence = new LineInfo(new LicenseStateStore(Path.Combine(folder, "licence")));
            licence.RequestInterval = TimeSpan.Zero;
            var settings = new SettingStorage(folder, null);
            settings.EnsureDefaultSettingsCreated(LicenseStatusMode.Professional);
            server = new NetworkEventArgs(StubLoader.ProductInfo, transport, settings, new DeploymentSite(), () => { });
            server.GetCurrentLicense = () => (DatabaseScope)licence.GetCurrent();
            server.EffectiveMode = () => licence.GetCurrent().EffectiveMode;
        }

        public void Dispose()
        {
            server.Dispose();
            transport.Dispose();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        void FreeMode()
        {
            licence.InsertToolbar(false);
            licence.ApplyLicense(licence.ValidateLicense().ID, LicenseStatusMode.None);
        }

        [Fact]
        public async Task ClientCreatesTraceOverTransportAndSeesItsStatusChangeUntilClosed()
        {
            var running = new TaskCompletionSource<ICollectorStatusEventArgs>();
            var closed = new TaskCompletionSource<ICollectorStatusEventArgs>();
            server.CollectionStatusEvent += s =>
            {
                if (s.NewStatus == CollectorStatus.Running) running.TrySetResult(s);
                if (s.NewStatus == CollectorStatus.Closed) closed.TrySetResult(s);
            };

            using (var client = new TcpClientTransport(transport.Port))
            {
                var proxy = new Remotable(server.ContractID, client);
                var collectorID = proxy.DoRemoteFunction<string>(nameof(NetworkEventArgs.CreateNewTrace),
                    "127.0.0.1", IPAddress.Loopback, "localhost", string.Empty, TimeSpan.FromSeconds(1), null, true);

                Assert.Equal(collectorID, (await running.Task.WaitAsync(TimeSpan.FromSeconds(10))).CollectorID);
                Assert.Equal(1, server.RunningCollectorCount());

                // The collector reaches the client as its proxy, which pauses and closes it.
                var collector = proxy.DoRemoteFunction<CollectorProxy>(nameof(NetworkEventArgs.GetCollectorByID), collectorID);
                collector.SetTransport(client);
                Assert.Equal(collectorID, collector.CollectorID);
                Assert.Equal(CollectorStatus.Paused, collector.Pause());
                Assert.Equal(CollectorStatus.Closed, collector.Close(false));
                await closed.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.False(server.ContainsCollectorKey(collectorID));
            }
        }

        [Fact]
        public void TraceOverTheSessionStorageGetsAFileInTheCurrentPeriodFolder()
        {
            var dataFolder = Path.Combine(folder, "data");
            using (var storage = NodeEditor.PrintMemory<SQLitePCL.SQLite3Provider_e_sqlite3>(() => NetworkEventArgs.SettingStorage.GetServerSettings().FlexStoragePeriod, dataFolder, false, null, e => { }))
            using (var storageTransport = new TcpServerTransport(0))
            using (var storedServer = new NetworkEventArgs(StubLoader.ProductInfo, storageTransport, NetworkEventArgs.SettingStorage, storage, () => { }))
            {
                var collectorID = storedServer.CreateNewTrace("127.0.0.1", IPAddress.Loopback, "", null, TimeSpan.Zero, null, false);

                var session = (MethodManager)NodeEditor.QuoteActivator[storedServer.GetCollectorByID(collectorID).SessionID];
                var periodFolder = NodeEditor.EnablePage(DateTime.UtcNow, (TreeNodeSettings.XmlFileScope)NetworkEventArgs.SettingStorage.GetServerSettings().FlexStoragePeriod, out string label, false);
                Assert.True(File.Exists(session.captionInstance.PrintAddin));
                Assert.Equal(periodFolder, Path.GetDirectoryName(session.captionInstance.PrintAddin));
                Assert.StartsWith(dataFolder, periodFolder);
            }
        }

        [Fact]
        public void FreeModeRefusesSampleFileLoading()
        {
            FreeMode();
            Assert.Throws<CrcValidationFailedException>(() => server.LoadPPSample(Path.Combine(folder, "none.pp2"), null));
            Assert.Equal(0, server.CollectorCount());
        }

        [Fact]
        public async Task FreeModeRefusesCloudConnect()
        {
            FreeMode();
            await Assert.ThrowsAsync<CloudConnectLicenseException>(() => server.ActivateMagneto("link"));
            var e = await Assert.ThrowsAsync<Exception>(() => server.CreateNewTraceOnSentinel("target", null, TimeSpan.FromSeconds(1), 1, false));
            Assert.Equal("CloudConnect must be enabled to use this feature.", e.Message);
        }
    }
}
