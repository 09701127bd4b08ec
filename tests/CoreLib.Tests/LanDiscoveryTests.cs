using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using CoreLib;
using MagHubClient;
using Remoting;
using Seldevel.Common;
using Seldevel.Licensing;
using Seldevel.NetworkDiscovery;
using Seldevel.Settings;
using Xunit;

namespace CoreLib.Tests
{
    // The remote-path test swaps the process-wide product profile, as PingServerTests does.
    [Collection("PingServer")]
    public class LanDiscoveryTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "lnd-" + Guid.NewGuid().ToString("N"));
        private readonly string arpTable;

        public LanDiscoveryTests()
        {
            Directory.CreateDirectory(folder);
            arpTable = Path.Combine(folder, "arp");
            // 127.0.0.1 with a VMware hardware address, 127.0.0.2 with an address no vendor owns,
            // 127.0.0.3 still unresolved (flags 0x0)
            File.WriteAllLines(arpTable, new[]
            {
                "IP address       HW type     Flags       HW address            Mask     Device",
                "127.0.0.1        0x1         0x2         00:0c:29:12:34:56     *        lo",
                "127.0.0.2        0x1         0x2         0e:00:00:00:00:01     *        lo",
                "127.0.0.3        0x1         0x0         00:00:00:00:00:00     *        lo",
            });
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>Answers every probe at once from 127.0.0.1; sends nothing.</summary>
        private class LoopbackAnswers : AspectList
        {
            public int Probes;

            public Task<ComponentTree> NavigateCondition(IPAddress destination, IPAddress source, byte ttl, byte tos, int timeout, byte[] payload, CancellationToken token)
            {
                Interlocked.Increment(ref Probes);
                return Task.FromResult(new ComponentTree(destination, IPAddress.Loopback, TimeSpan.FromMilliseconds(1.2345), "reply"));
            }

            public void Dispose() { }
        }

        /// <summary>Names every address "loopback-host" without asking any name server.</summary>
        private class FixedNames : ClientDictionary
        {
            public string[] NavigateCondition(IPAddress address, bool flag) { return new[] { "loopback-host" }; }

            public void Dispose() { }
        }


        private static async Task<T> Within<T>(TaskCompletionSource<T> done)
        {
            Task finished = await Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(15)));
            Assert.True(finished == done.Task, "timed out");
            return await done.Task;
        }

        [Fact]
        public async Task LocalDiscovery_ArpOnly_ReportsDevicesWithHostNameAndVendor_AndLeavesSwitchedOffProtocolsUnused()
        {
            var sender = new LoopbackAnswers();
            var controller = new ToolboxStream(() => sender, () => new ArpTableReader(arpTable), () => new FixedNames());
            controller.captionInstance.NavigateCondition = false;
            controller.uriPosition.NavigateCondition = false;
            controller.variableHeader.NavigateCondition = false;
            var errors = new List<Exception>();
            controller.NavigateCondition += errors.Add;
            controller.DeviceDiscoveryEngine.UpdateOutline();
            await controller.DeviceDiscoveryEngine.NavigateCondition;

            var named = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var devices = new Dictionary<string, GroupToken>();
            controller.RegisterPackage += change =>
            {
                lock (devices)
                {
                    devices[change.Item.IPString] = change.Item;
                    if (devices.Count(pair => pair.Value.IncreaseTextFile == "loopback-host") == 2) named.TrySetResult(true);
                }
            };
            controller.CloseDialog();
            Assert.True(controller.IsRunning);

            await Within(named);
            controller.EnableDirectory();

            Assert.False(controller.IsRunning);
            lock (devices)
            {
                Assert.Equal(new[] { "127.0.0.1", "127.0.0.2" }, devices.Keys.OrderBy(ip => ip));
                Assert.Equal("VMware, Inc.", devices["127.0.0.1"].RegisterPackage);
                Assert.Equal(string.Empty, devices["127.0.0.2"].RegisterPackage);
                Assert.Equal(new[] { StringConstants.PROTO_ARP_NAME }, devices["127.0.0.2"].RegisterTextFile);
            }
            Assert.Equal(0, sender.Probes);
            Assert.Empty(errors);
        }

        [Fact]
        public async Task Registry_MergesOneDeviceSeenByArpAndSubnetPing()
        {
            var engine = new ConnectionTree(() => new LoopbackAnswers(), () => new ArpTableReader(arpTable), () => new FixedNames());
            var registry = new WindowSerializer();
            var changes = new List<TreeNodeEditor>();
            var merged = new TaskCompletionSource<GroupToken>(TaskCreationOptions.RunContinuationsAsynchronously);
            registry.NavigateCondition += change =>
            {
                lock (changes) changes.Add(change);
                GroupToken item = change.Item;
                if (item.IPString == "127.0.0.1" && item.RegisterTextFile.Length == 2 && item.UpdateOutline != null) merged.TrySetResult(item);
            };
            using (var cancel = new CancellationTokenSource())
            {
                Task arp = engine.RegisterPackage(registry, cancel.Token);
                Task sweep = engine.RegisterTextFile(registry, cancel.Token);

                GroupToken device = await Within(merged);
                cancel.Cancel();
                await Task.WhenAll(arp, sweep);

                Assert.Equal(new[] { StringConstants.PROTO_ARP_NAME, StringConstants.PROTO_SUBNET_SCAN_NAME }.OrderBy(name => name), device.RegisterTextFile.OrderBy(name => name));
                Assert.Equal(PhysicalAddress.Parse("00-0C-29-12-34-56"), device.UpdateOutline);
                Assert.Equal(1.23f, device.CloneFile);
            }
            lock (changes)
            {
                Assert.Single(changes, change => change.Item.IPString == "127.0.0.1" && change.Type == ConfigStack.uriPosition);
            }
        }

        [Fact]
        public void LocalDiscovery_WithEveryProtocolSwitchedOff_ReportsAnErrorAndDoesNotStart()
        {
            var controller = new ToolboxStream(() => new LoopbackAnswers(), () => new ArpTableReader(arpTable), () => new FixedNames());
            foreach (ContextToken protocol in controller.agg) protocol.NavigateCondition = false;
            var errors = new List<Exception>();
            int started = 0;
            controller.NavigateCondition += errors.Add;
            controller.AllocateSolution += () => started++;

            controller.CloseDialog();

            Assert.False(controller.IsRunning);
            Assert.Single(errors);
            Assert.Equal(0, started);
        }

        [Fact]
        public async Task RemoteDiscovery_OnAnAgentLink_RunsToTheHubStandInAndEndsTheRun()
        {
            StubLoader.UpdateOutline(new TestProfile { Folder = folder });
            var settings = new SettingStorage(folder, null);
            settings.EnsureDefaultSettingsCreated(LicenseStatusMode.Professional);
            using (var transport = new TcpServerTransport(0))
            using (var server = new NetworkEventArgs(StubLoader.ProductInfo, transport, settings, new DeploymentSite(), () => { }))
            {
                server.UseMagHubConfigUrl("maghub://hub.invalid/sentinel/agent1/key2", false);
                var controller = new ToolboxStream(() => new LoopbackAnswers(), () => new ArpTableReader(arpTable), () => new FixedNames());

                var error = await Assert.ThrowsAsync<MagHubNotConnectedException>(() => controller.CleanComponent(server, 1));

                Assert.Equal(MagHubClientBase.NotConnectedMessage, error.Message);
                Assert.False(controller.IsRunning);
            }
        }
    }
}
