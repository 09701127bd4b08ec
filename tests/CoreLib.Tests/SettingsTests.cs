using System;
using System.IO;
using System.Linq;
using MetaUI;
using Seldevel.Licensing;
using Seldevel.Settings;
using Xunit;

namespace CoreLib.Tests
{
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
    }
}
