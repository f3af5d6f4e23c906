using System;
using System.IO;
using Evribex.AndroidHost;
using Evribex.Tests.Mobile;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Model;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Evribex.Tests.App
{
    /// <summary>
    /// The program started as AndroidHost starts it (a Honeywell CT60), on its own data folder, pointed at the
    /// server stand-in.
    /// </summary>
    public abstract class AppStartTest : IDisposable
    {
        private static int nextActivationCode = 3;

        protected readonly string AppData = Path.Combine(Path.GetTempPath(), "evribex-tests", Guid.NewGuid().ToString("N"));
        protected DeviceHost Device;

        /// <summary>
        /// What the device is; a test may change it before it starts the device.
        /// </summary>
        protected readonly HostConfig Config;

        protected AppStartTest()
        {
            Config = new HostConfig
            {
                AppData = AppData,
                Manufacturer = "Honeywell",
                Model = "CT60",
                // The app reads its server list once per process: the loopback server of the server tests is named too.
                Settings = { ["ServerSetting_L"] = StandInServer.Setting, ["ServerSetting_T"] = ServerTest.TestServerSetting },
            };
        }

        protected DeviceHost Start()
        {
            Device?.Dispose();
            Device = DeviceHost.Start(Config);
            return Device;
        }

        /// <summary>
        /// A started device enrolled with one of the stand-in's activation codes (each is spent once), back on the menu.
        /// </summary>
        protected DeviceHost StartEnrolled()
        {
            Start();
            int code = nextActivationCode++;
            Device.Command($"type Key = ACT{code:000}L{code:000}");
            Assert.Contains("SynchronizationResultView", Device.Command("tap Cmd enroll"));
            Assert.Contains("MenuView", Device.Command("tap Cmd back to menu"));
            return Device;
        }

        /// <summary>
        /// What the app has sent to the server stand-in (its GET /stored), as JSON.
        /// </summary>
        protected static string Stored() => new System.Net.Http.HttpClient().GetStringAsync(StandInServer.BaseUrl + "stored").Result;

        public void Dispose() => Device?.Dispose();
    }

    public class StartTests : AppStartTest
    {
        [Fact]
        public void AFreshDeviceEnrollsAndAnEnrolledOneStartsOnTheMenu()
        {
            Assert.StartsWith("=== DeviceEnrollmentView", Start().Screen());

            string menu = StartEnrolled().Screen();
            Assert.Contains("- Scan in", menu);

            Assert.StartsWith("=== MenuView", Start().Screen());
        }

        [Fact]
        public void AMigrationStepThatFailsIsTriedAgainBeforeTheLaterOnes()
        {
            StartEnrolled();
            using (var realm = Device.Services.GetRequiredService<RealmGate>().GetInstance())
            {
                realm.Write(() =>
                {
                    realm.Add(new RApplicationData { Key = "RealmPostMigration", Value = "15", KeepOnUnregister = true }, true);
                    // Step 19 patches unsent document numbers, a missing one among them; step 22 cannot read this date.
                    realm.Add(new RDocument { DocumentType = "Invoice" });
                    realm.Add(new RDocument { DocumentType = "DeliveryNote", DocumentNumber = "DN#1" }).Properties.Add(new RProperty { Name = "ExpectedDeliveryDate", Value = "soon" });
                });
            }

            Assert.StartsWith("=== MenuView", Start().Screen());

            using var migrated = Device.Services.GetRequiredService<RealmGate>().GetInstance();
            Assert.Equal("19", migrated.Find<RApplicationData>("RealmPostMigration").Value);
        }
    }
}
