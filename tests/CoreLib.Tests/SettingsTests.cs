using System;
using System.IO;
using System.Linq;
using CoreLib;
using MetaUI;
using Remoting;
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Controller;
using Seldevel.ImportExport;
using Seldevel.Licensing;
using Seldevel.Settings;
using Seldevel.Settings.Server;
using Seldevel.ViewModel;
using Xunit;

namespace CoreLib.Tests
{
    [Collection("PingServer")]
    public class SettingsTests : IDisposable
    {

        private readonly string _folder;

        public SettingsTests()
        {
            _folder = Path.Combine(Path.GetTempPath(), "settings-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private SettingStorage Open()
        {
            return new SettingStorage(_folder, (path, required) => null);
        }

        /// <summary>
        /// The settings as the start opens them: resource files from beside the program.
        /// </summary>
        private SettingStorage OpenWithResources()
        {
            return new SettingStorage(_folder, Server.Program.ReadResourceFile);
        }

        /// <summary>
        /// Runs the action against the ping server and alert system joined over one transport the
        /// way the start joins them.
        /// </summary>
        private void WithPingServer(Action<SettingStorage, NetworkEventArgs, LineInfo, TcpServerTransport> action)
        {
            RemoteHelper.Init(ConstructType.ServerAndClient);
            StubLoader.UpdateOutline(new TestProfile { Folder = _folder });
            var settings = OpenWithResources();
            settings.EnsureDefaultSettingsCreated(LicenseStatusMode.Professional);
            var licence = new LineInfo(new LicenseStateStore(Path.Combine(_folder, "licence")));
            using (var transport = new TcpServerTransport(0))
            using (var server = new NetworkEventArgs(StubLoader.ProductInfo, transport, settings, new DeploymentSite(), () => { }))
            {
                transport.Start();
                server.GetCurrentLicense = () => (DatabaseScope)licence.GetCurrent();
                new AlertSystem(null, server, licence, transport);
                action(settings, server, licence, transport);
            }
        }

        [Fact]
        public void DefaultSettingsAreWrittenAndAChangeSurvivesARestart()
        {
            var storage = Open();
            storage.EnsureDefaultSettingsCreated(LicenseStatusMode.Professional);
            Assert.True(File.Exists(storage.SettingsFileServerPath));

            var reopened = Open();
            var config = reopened.GetServerConfiguration();
            Assert.Equal(reopened.GetServerSettings().DefaultConfigID, config.ID);
            Assert.Equal(TimeSpan.FromSeconds(2.5), config.Engine.TraceInterval);
            Assert.Equal(25, reopened.GetServerSettings().EmailSettings.ServerPort);

            config.Engine.TraceInterval = TimeSpan.FromSeconds(10);
            reopened.GetServerSettings().EmailSettings.SmtpServer = "smtp.example.test";
            reopened.SaveServerSettings(reopened.GetServerSettings());

            var restarted = Open();
            restarted.EnsureDefaultSettingsCreated(LicenseStatusMode.Professional);
            Assert.Equal(TimeSpan.FromSeconds(10), restarted.GetServerConfiguration().Engine.TraceInterval);
            Assert.Equal("smtp.example.test", restarted.GetServerSettings().EmailSettings.SmtpServer);
            Assert.Single(restarted.GetServerSettings().Configurations);
        }

        [Fact]
        public void FreeModeKeepsOnlyTheDefaultConfigurationAndSavesThroughTheRestrictedPath()
        {
            var storage = Open();
            storage.EnsureDefaultSettingsCreated(LicenseStatusMode.Professional);
            var settings = storage.GetServerSettings();
            settings.Configurations.Add(storage.CreateServerConfiguration());
            storage.SaveServerSettings(settings);

            var free = Open();
            free.EnsureDefaultSettingsCreated(LicenseStatusMode.Free);
            var freeSettings = free.GetServerSettings();
            Assert.Single(freeSettings.Configurations);
            freeSettings.Configurations[0].Shared.LatencyLevelWarn = 150;
            freeSettings.EmailSettings.SmtpServer = "smtp.example.test";
            free.SaveServerSettings(freeSettings);

            var onDisk = Open().GetServerSettings();
            Assert.Equal(2, onDisk.Configurations.Count);
            Assert.Equal(150, onDisk.Configurations[0].Shared.LatencyLevelWarn);
            Assert.Null(onDisk.EmailSettings.SmtpServer);
        }

        [Fact]
        public void SmtpPasswordIsStoredEncryptedAndReadBack()
        {
            var storage = Open();
            var settings = storage.GetServerSettings();
            settings.EmailSettings.SmtpServerPassword = "pa55word";
            storage.SaveServerSettings(settings);

            var text = File.ReadAllText(storage.SettingsFileServerPath);
            Assert.DoesNotContain("pa55word", text);
            Assert.Contains("enc::::", text);
            Assert.Equal("pa55word", settings.EmailSettings.SmtpServerPassword);
            Assert.Equal("pa55word", Open().GetServerSettings().EmailSettings.SmtpServerPassword);
        }

        [Fact]
        public void MetaSettingsSaveAListOfConfigurationsIntoSettings()
        {
            var storage = Open();
            storage.EnsureDefaultSettingsCreated(LicenseStatusMode.Professional);
            var source = storage.GetServerSettings();
            source.Configurations.Add(storage.CreateServerConfiguration());

            var meta = MetaSettings.Deserialize(new MetaSettings(source).Serialize(false));
            var list = meta.GetSetting(Paths.PingserverConfigurations);
            list.Children[1][Paths.UserDisplayName].SetValue("Renamed");

            var target = new ServerSettings();
            meta.Save(target);

            Assert.Equal(2, target.Configurations.Count);
            Assert.All(target.Configurations, c => Assert.IsType<ServerConfiguration>(c));
            Assert.Equal(source.Configurations.Select(c => c.ID), target.Configurations.Select(c => c.ID));
            Assert.Equal("Renamed", target.Configurations[1].Name);
        }

        [Fact]
        public void TraceIntervalAndSmtpChangesSavedThroughTheServicesSurviveARestart()
        {
            WithPingServer((settings, server, licence, transport) =>
            {
                using (var client = new TcpClientTransport(transport.Port))
                {
                    var pingServer = new Remotable(server.ContractID, client);
                    var meta = MetaSettings.Deserialize(pingServer.DoRemoteFunction<IMetaStuff>(nameof(NetworkEventArgs.GetSettingMetaUI), "global").Settings);
                    meta.GetSetting(Paths.PingserverConfigurations).Children[0][Paths.PingService]["TraceInterval"].SetValue(TimeSpan.FromSeconds(10));
                    pingServer.DoRemoteFunction(nameof(NetworkEventArgs.SaveMetaSettings), meta);

                    var email = new MetaSettings(new EmailSettings { SmtpServer = "smtp.example.test", UseSmtpAuth = true, SmtpServerPassword = "pa55word" });
                    new Remotable("", client).DoRemoteFunction(nameof(AlertSystem.SaveEmailSettings), email);
                }
            });

            var restarted = Open();
            Assert.Equal(TimeSpan.FromSeconds(10), restarted.GetServerConfiguration().Engine.TraceInterval);
            Assert.Equal("smtp.example.test", restarted.GetServerSettings().EmailSettings.SmtpServer);
            Assert.Equal("pa55word", restarted.GetServerSettings().EmailSettings.SmtpServerPassword);
            Assert.DoesNotContain("pa55word", File.ReadAllText(restarted.SettingsFileServerPath));
        }

        [Fact]
        public void SettingsScreenLoadsTheTreeAddsAConfigurationAndSavesBothSides()
        {
            WithPingServer((settings, server, licence, transport) =>
            {
                var screen = new SettingsViewModel(() => licence.GetCurrent(), server, settings);
                screen.Load();
                var defaultID = settings.GetServerSettings().DefaultConfigID;
                Assert.NotNull(screen.SearchConfigForID(Paths.ClientConfigurations, defaultID));

                var id = screen.CreateNewConfig();
                screen.SearchConfigForID(Paths.PingserverConfigurations, id)[Paths.UserDisplayName].SetValue("Second");
                screen.SearchConfigForID(Paths.PingserverConfigurations, defaultID)[Paths.PingService]["TraceInterval"].SetValue(TimeSpan.FromSeconds(5));
                screen.Save();
            });

            var restarted = Open();
            Assert.Equal(new[] { "Default config", "Second" }, restarted.GetServerSettings().Configurations.Select(c => c.Name));
            Assert.Equal(TimeSpan.FromSeconds(5), restarted.GetServerConfiguration().Engine.TraceInterval);
            Assert.Equal(restarted.GetServerSettings().Configurations.Select(c => c.ID), restarted.GetClientSettings().Configurations.Select(c => c.ID));
        }
    }
}
