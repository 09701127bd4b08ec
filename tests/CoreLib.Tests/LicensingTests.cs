using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CoreLib;
using LicenseServer;
using Remoting;
using Seldevel.Licensing;
using Xunit;

namespace CoreLib.Tests
{
    [Collection("Licensing")]
    public class LicensingTests : IDisposable
    {
        readonly string dataFolder = Path.Combine(Path.GetTempPath(), "lic-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            CommandTable.childUserData = null;
            if (Directory.Exists(dataFolder))
                Directory.Delete(dataFolder, true);
        }

        LineInfo NewService()
        {
            var service = new LineInfo(new LicenseStateStore(dataFolder));
            service.RequestInterval = TimeSpan.Zero;
            return service;
        }

        [Fact]
        public void FreshDataFolderWithoutKeyStartsTheTrial()
        {
            var service = NewService();
            var license = service.ValidateLicense();
            service.ApplyLicense(license.ID, LicenseStatusMode.None);

            var current = service.GetCurrent();
            Assert.Equal(EntitlementSource.Trial, current.Source);
            Assert.True(current.ActiveTrial);
            Assert.Equal(1, current.DaysRunInTrial);
            Assert.Equal(LicenseStatusMode.Professional, current.EffectiveMode);
            Assert.Equal(LicenseStatusMode.Professional, new LicenseStateStore(dataFolder).Load().akx);
        }

        [Fact]
        public void TrialIsCountedOncePerDayAndKeptAcrossRestarts()
        {
            var first = NewService().ValidateLicense();
            var store = new LicenseStateStore(dataFolder);
            store.Reset();
            var second = new LineInfo(store).ValidateLicense();

            Assert.Equal(1, second.DaysRunInTrial);
            Assert.Equal(first.InstallDate, second.InstallDate);
            Assert.Equal(first.TrialExpirationDate, second.TrialExpirationDate);
        }

        [Fact]
        public void UnreadableTrialRecordCountsAsExpired()
        {
            NewService().ValidateLicense();
            File.WriteAllBytes(Path.Combine(dataFolder, "trial.dat"), Enumerable.Repeat((byte)7, 64).ToArray());

            var license = NewService().ValidateLicense();

            Assert.True(license.TrialExpired);
            Assert.Equal(InvalidReason.TrialExpired, license.InvalidReason);
            Assert.Equal(LicenseStatusMode.Free, license.EntitledMode);
            Assert.False(license.IsOK);
        }

        [Fact]
        public void WithoutTrialTheDecisionIsFree()
        {
            var service = NewService();
            service.InsertToolbar(false);

            var license = service.ValidateLicense();
            service.ApplyLicense(license.ID, LicenseStatusMode.None);

            Assert.Equal(EntitlementSource.None, service.GetCurrent().Source);
            Assert.Equal(LicenseStatusMode.Free, service.GetCurrent().EffectiveMode);
            Assert.True(service.GetCurrent().IsOK);
        }

        [Fact]
        public async Task MalformedKeyIsRefusedWithoutAskingTheServer()
        {
            using (var server = new LicenseServerStandIn())
            {
                CommandTable.childUserData = server.Url;
                var service = NewService();

                var license = await service.ValidateLicenseKey("not a key!", "user", null, null);

                Assert.Equal(InvalidReason.InvalidKeyString, license.InvalidReason);
                Assert.Equal(LicenseStatusMode.Free, license.EntitledMode);
                Assert.Equal(0, server.RequestCount);
            }
        }

        [Fact]
        public async Task UnsignedKeyGoesToTheServerAndIsRefused()
        {
            using (var server = new LicenseServerStandIn())
            {
                CommandTable.childUserData = server.Url;
                var service = NewService();
                var trial = service.ValidateLicense();
                service.ApplyLicense(trial.ID, LicenseStatusMode.None);

                // Well formed, product Professional, no signature: it needs the server's word.
                var license = await service.ValidateLicenseKey("AEBAA-AAAAA-AAAAA-AAAAE", "user", null, null);

                Assert.Equal(1, server.RequestCount);
                Assert.Equal(InvalidReason.ServerCheckRequired, license.InvalidReason);
                Assert.Equal(LicenseStatusMode.Free, license.EntitledMode);
                Assert.NotNull(((DatabaseScope)license).ExceptionBundle);
                Assert.True(service.RegisterPackage);
                Assert.Equal(EntitlementSource.Trial, service.GetCurrent().Source);
            }
        }

        [Fact]
        public void SnapshotAppliesThroughTheService()
        {
            var service = NewService();
            var license = service.ValidateLicense();
            service.ApplyLicense(license.ID, LicenseStatusMode.None);

            var snapshot = (RemoteLicense)service.SelectGroup();
            snapshot.Apply(LicenseStatusMode.Standard);

            Assert.Equal(LicenseStatusMode.Professional, snapshot.EffectiveMode);
            Assert.Equal(LicenseStatusMode.Standard, service.GetCurrent().EffectiveMode);
        }
    
        [Fact]
        public async Task ClientGetsTheSnapshotOverTheTransport()
        {
            ContractHelper.Init(ConstructType.ServerAndClient, new[] { typeof(LineInfo).Assembly });
            using (var transport = new TcpServerTransport(0))
            {
                transport.Start();
                var service = new LineInfo(new LicenseStateStore(dataFolder), transport);
                var license = service.ValidateLicense();
                service.ApplyLicense(license.ID, LicenseStatusMode.None);

                using (var client = new TcpClientTransport(transport.Port))
                {
                    var snapshot = (ILicense)await client.InvokeAsync(service.ContractID, "SelectGroup", new object[0]);

                    Assert.Equal(service.GetCurrent().ID, snapshot.ID);
                    Assert.Equal(LicenseStatusMode.Professional, snapshot.EffectiveMode);

                    // The licence itself crosses as its surrogate, the read-only snapshot.
                    var current = await client.InvokeAsync(service.ContractID, "GetCurrent", new object[0]);
                    Assert.Equal(service.GetCurrent().ID, Assert.IsType<RemoteLicense>(current).ID);
                }
            }
        }

        [Fact]
        public async Task KeyAClientEntersGoesToTheStandInAndTheModeStays()
        {
            ContractHelper.Init(ConstructType.ServerAndClient, new[] { typeof(LineInfo).Assembly });
            using (var server = new LicenseServerStandIn())
            using (var transport = new TcpServerTransport(0))
            {
                CommandTable.childUserData = server.Url;
                transport.Start();
                var service = new LineInfo(new LicenseStateStore(dataFolder), transport);
                service.RequestInterval = TimeSpan.Zero;
                var decided = service.ValidateLicense();
                service.ApplyLicense(decided.ID, LicenseStatusMode.None);

                using (var client = new TcpClientTransport(transport.Port))
                {
                    var proxy = new Remotable(service.ContractID, client);
                    var keyed = await proxy.DoRemoteFunctionAsync<ILicense>("ValidateLicenseKey", "AEBAA-AAAAA-AAAAA-AAAAE", "user", null, null);

                    Assert.Equal(1, server.RequestCount);
                    Assert.Equal(InvalidReason.ServerCheckRequired, keyed.InvalidReason);
                    Assert.Equal(LicenseStatusMode.Professional, proxy.DoRemoteFunction<ILicense>("GetCurrent").EffectiveMode);
                }
            }
        }
    }
}
