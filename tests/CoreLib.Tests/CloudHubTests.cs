using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CoreLib;
using MagHubClient;
using MagHubShared;
using Seldevel.Controller;
using Seldevel.Settings;
using Xunit;

namespace CoreLib.Tests
{
    public class CloudHubTests : IDisposable
    {
        const string MagnetoUrl = "maghub://hub.invalid/magneto/viewer1/key1";
        const string SentinelUrl = "maghub://hub.invalid/sentinel/agent1/key2";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "hub-" + Guid.NewGuid().ToString("N"));
        private readonly SettingStorage storage;

        public CloudHubTests()
        {
            Directory.CreateDirectory(folder);
            storage = new SettingStorage(folder, null);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private MagHubService NewService()
        {
            return new MagHubService(null, BitmapProvider.PacketGenerators, storage, storage, null, null);
        }

        private void EnableCloudConnect()
        {
            var settings = storage.GetServerSettings();
            settings.CloudServerSettings.BetaEnablementProtocolUrl = SettingStorage.ENABLE_CLOUDCONNECT_BETA;
            storage.SaveServerSettings(settings);
        }

        [Fact]
        public void MagnetoLinkIsKeptAndItsClientReportsNotConnected()
        {
            EnableCloudConnect();
            var hub = NewService();

            // As the ping server does it: the link goes into the settings, then the clients are rebuilt.
            storage.UseMagHubConfigUrl(MagnetoUrl);
            hub.UpdateMagHubClients(true);

            Assert.False(hub.MagnetoClient.IsConnected);
            Assert.Equal(MagHubClientConnectionState.Disconnected, hub.MagnetoClient.ConnectionState);
            Assert.Null(hub.SentinelClient);
            Assert.Equal(MagnetoUrl, new SettingStorage(folder, null).GetServerSettings().CloudServerSettings.MagnetoConfigProtocolUrl);
        }

        [Fact]
        public void LinksOfTheOtherRoleAndMalformedLinksAreRefused()
        {
            Assert.Throws<ArgumentException>(() => storage.UseMagHubConfigUrl("maghub://hub.invalid/magneto"));
            // A viewer link needs Cloud Connect enabled on the account.
            Assert.Throws<CloudConnectConfigException>(() => storage.UseMagHubConfigUrl(MagnetoUrl));

            EnableCloudConnect();
            storage.UseMagHubConfigUrl(MagnetoUrl);

            Assert.Throws<CloudConnectConfigException>(() => storage.UseMagHubConfigUrl(SentinelUrl));
            Assert.False(storage.GetServerSettings().CloudServerSettings.IsSentinelClient);
        }

        [Fact]
        public async Task ConnectionTestChecksTheLinkBeforeCallingTheHub()
        {
            var hub = NewService();

            Assert.Equal("Invalid configuration URL", await hub.TestClientConnectionConfiguration("not a link", "m1", MagHubConfigMode.Magneto));
            Assert.Equal("This configuration URL is not for Magneto mode", await hub.TestClientConnectionConfiguration(SentinelUrl, "m1", MagHubConfigMode.Magneto));
        }

        [Fact]
        public async Task CloudConnectCallsGoToTheConfiguredAddress()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var address = "http://localhost:" + port + "/";
            var settings = storage.GetServerSettings();
            settings.CloudServerSettings.CloudConnectUrl = address;
            storage.SaveServerSettings(settings);

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(address);
                listener.Start();
                var served = listener.GetContextAsync().ContinueWith(t =>
                {
                    var body = Encoding.UTF8.GetBytes("{\"Success\":false,\"ErrorMessage\":\"no seats\"}");
                    t.Result.Response.OutputStream.Write(body, 0, body.Length);
                    t.Result.Response.Close();
                    return t.Result.Request.Url;
                });

                var error = await Assert.ThrowsAsync<Exception>(() => NewService().EnableMagnetoFromLicense("KEY-1", "viewer", "m1"));

                Assert.Equal("Error checking if license is available: no seats", error.Message);
                Assert.Equal("/License/CheckAndActivate", (await served).AbsolutePath);
            }
        }
    }
}
