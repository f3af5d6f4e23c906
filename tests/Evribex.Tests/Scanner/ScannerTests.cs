/*
 * Drives AndroidScannerManager through each kind of scanner it supports, using simulated device
 * libraries, and checks that a simulated read reaches the listener with the expected code, status
 * and symbology name. Each test connects through Connect, which picks the scanner type, enables
 * one symbology and registers reads.Add, so every delivered read lands in reads. Depending on the
 * device, reads arrive synchronously, through broadcasts or through the main thread, so each test
 * waits in the matching way before asserting. Restarts the manager asks for are recorded in
 * restarts instead of happening, and Dispose disconnects and releases whatever scanner is current.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evribex.Tests.Mobile;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Droid.Scanner;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Scanner;
using Honeywell.AIDC.CrossPlatform;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Evribex.Tests.Scanner
{
    public class ScannerTests : AppDataTest, System.IDisposable
    {
        private readonly AppSettingsManager settings;
        private readonly AndroidScannerManager manager;
        /// <summary>
        /// Each read the listener receives, in order; tests expect exactly one, or none when a read
        /// must be dropped.
        /// </summary>
        private readonly List<CodeScanCompletedEventArgs> reads = new List<CodeScanCompletedEventArgs>();
        private readonly List<string> restarts = new List<string>();

        /// <summary>
        /// Stands in for restarting the app: it only records the message text, so a test can count
        /// restart requests.
        /// </summary>
        private sealed class Restarter : IRestarter
        {
            private readonly List<string> restarts;

            public Restarter(List<string> restarts) => this.restarts = restarts;

            public void RestartWithOkDisplayMessage(string windowTitleText, string windowText, string closeButtonText) => restarts.Add(windowText);
        }

        public ScannerTests()
        {
            settings = new AppSettingsManager(Storage);
            // ScannerInit reads the same settings the tests change, which is how the
            // one-dimensional test turns those symbologies on before reconnecting.
            manager = new AndroidScannerManager(NullLoggerFactory.Instance, new Android.App.Activity(), null, new ScannerInit(settings), new Restarter(restarts), null);
        }

        public void Dispose()
        {
            // Disconnect comes before Release; both are skipped when no scanner is current.
            manager.CurrentScanner?.Disconnect();
            manager.CurrentScanner?.Release();
        }

        private IScanner Connect(ScannerType type, CodeType symbology = CodeType.QRCode)
        {
            // Symbology and listener are set before Connect, so the scanner is fully set up by the
            // time it connects.
            var scanner = manager.InitializeScanner(type);
            scanner.SetSymbologyEnabled(symbology, true);
            scanner.RegisterScanListener(reads.Add);
            scanner.Connect();
            return scanner;
        }

        private static async Task AllBroadcastsDelivered()
        {
            // Awaiting one delivery can send another broadcast and replace BroadcastsDelivered, so
            // the loop waits again until a pass ends with the same task it awaited.
            Task delivered;
            do
            {
                delivered = Android.Content.Context.BroadcastsDelivered;
                await delivered;
            }
            while (delivered != Android.Content.Context.BroadcastsDelivered);
        }

        // The managers hand each read on through the main thread.
        private static Task MainThreadDone() => Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => { });

        [Fact]
        public void TheSimulatorScannerHandsOnTheCodeItIsGiven()
        {
            // No waiting: the simulator's read is expected in reads as soon as SendSimulatorCode
            // returns.
            Connect(ScannerType.MockFile).SendSimulatorCode("00106141411234567897");

            Assert.Equal("00106141411234567897", Assert.Single(reads).Code);
        }

        [Fact]
        public async Task AHoneywellImagerReadReachesTheListenerWithItsSymbology()
        {
            Connect(ScannerType.Honeywell2D);
            // The short delay lets the connect finish before the simulated read.
            await Task.Delay(100);

            BarcodeReader.Simulate("dcs.scanner.imager", "010950600013435221ABC123", "DataMatrix");
            await MainThreadDone();

            var read = Assert.Single(reads);
            // The symbology comes in as DataMatrix and is handed on as DATAMATRIX, with status
            // Success.
            Assert.Equal(("010950600013435221ABC123", CodeScanCompletedStatus.Success, "DATAMATRIX"), (read.Code, read.Status, read.TypeData));
        }

        [Fact]
        public async Task AUrovoEngineReadReachesTheListener()
        {
            Connect(ScannerType.Urovo);

            Android.Device.ScanEngine.Read("https://id.gs1.org/01/09506000134352/21/ABC123", Android.Device.Scanner.Configuration.Symbology.Qrcode);
            // The read travels as a broadcast, so one delivery round is awaited; this scanner
            // reports status Ok and the name QR.
            await Android.Content.Context.BroadcastsDelivered;

            var read = Assert.Single(reads);
            Assert.Equal(("https://id.gs1.org/01/09506000134352/21/ABC123", CodeScanCompletedStatus.Ok, "QR"), (read.Code, read.Status, read.TypeData));
        }

        [Fact]
        public void ADatalogicEngineReadReachesTheListener()
        {
            Connect(ScannerType.Datalogic, CodeType.DataMatrix);

            // No waiting here either: the read must be in reads as soon as Simulate returns.
            Com.Datalogic.Decode.BarcodeManager.Simulate("010950600013435221ABC123", Com.Datalogic.Decode.Symbology.Datamatrix);

            var read = Assert.Single(reads);
            Assert.Equal(("010950600013435221ABC123", CodeScanCompletedStatus.Success, "DATAMATRIX"), (read.Code, read.Status, read.TypeData));
        }

        [Fact]
        public async Task ACognexReaderLoadsItsConfigurationFromTheAssetsOnFirstConnectAndHandsOnItsReads()
        {
            Android.Content.Res.AssetManager.Folder = System.IO.Path.Combine(AppData, "Assets");
            System.IO.Directory.CreateDirectory(Android.Content.Res.AssetManager.Folder);
            // The asset file name carries the model and firmware given to the attached reader
            // below, and its three bytes are what the reader must end up with as its
            // configuration.
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(Android.Content.Res.AssetManager.Folder, "Cognex_MX-1502_5.7.0.cfg"), new byte[] { 1, 2, 3 });
            var reader = Com.Cognex.Dataman.Sdk.DataManSystem.Attached = new Com.Cognex.Dataman.Sdk.DataManSystem("MX-1502", "5.7.0", "1A2B3C");

            Connect(ScannerType.COGNEX_MXDEVICE, CodeType.DataMatrix);
            reader.Read("010950600013435221ABC123", "DATAMATRIX");
            await MainThreadDone();

            Assert.Equal(new byte[] { 1, 2, 3 }, reader.Configuration);
            var read = Assert.Single(reads);
            Assert.Equal(("010950600013435221ABC123", "DATAMATRIX"), (read.Code, read.TypeData));
        }

        [Fact]
        public async Task AZebraDeviceWithoutTheProfileGetsItAndRestartsThenItsScansReachTheListener()
        {
            global::Zebra.DataWedge.DataWedgeService.Install();
            // Removing the profile makes the first connect find it missing, which must create it
            // and ask for exactly one restart.
            global::Zebra.DataWedge.DataWedgeService.Profiles.Remove("Briveria");

            Connect(ScannerType.INTERNAL_IMAGER);
            await AllBroadcastsDelivered();
            Assert.Single(restarts);

            // After the restart the app connects again, to the profile it made.
            Connect(ScannerType.INTERNAL_IMAGER);
            // Broadcasts are drained after each step so the profile setup and the scan have been
            // handled before the next step and the asserts.
            await AllBroadcastsDelivered();
            global::Zebra.DataWedge.DataWedgeService.Scan("010950600013435221ABC123", "DATAMATRIX");
            await AllBroadcastsDelivered();

            Assert.Contains("Briveria", global::Zebra.DataWedge.DataWedgeService.Profiles);
            var read = Assert.Single(reads);
            Assert.Equal(("010950600013435221ABC123", "DATAMATRIX"), (read.Code, read.TypeData));
        }

        [Fact]
        public async Task AnRfidTagReadWithTheHandheldTriggerReachesTheListenerDecoded()
        {
            // The tag is encoded and placed in the sled's field as hex; the listener must receive
            // the decoded code string, not the hex.
            var tag = new Evribex.Zebra.MXDevice.Sgtin198 { Filter = 1, Partition = 5, CompanyPrefix = 9506000, ItemRef = 13435, SerialNumber = "ABC123" };
            var sled = new Com.Zebra.Rfid.Api3.RFIDReader();
            sled.TagsInField.Add(System.Convert.ToHexString(tag.Encode()));
            Com.Zebra.Rfid.Api3.Readers.Attached.Add(sled);

            Connect(ScannerType.ZEBRA_RFD2000);
            // Polls every 50 ms for up to 100 tries, about five seconds, until the manager has
            // turned on handheld events, before the trigger is pressed.
            for (var i = 0; i < 100 && !sled.Events.HandheldEvent; i++) await Task.Delay(50);
            sled.PressTrigger(true);
            // Same five-second bound, this time waiting for the tag read to reach reads.
            for (var i = 0; i < 100 && reads.Count == 0; i++) await Task.Delay(50);

            Assert.Equal("010950600013435221ABC123", Assert.Single(reads).Code);
        }

        [Fact]
        public async Task AOneDimensionalCodeIsDroppedUnlessOneDimensionalSymbologiesAreOn()
        {
            Connect(ScannerType.Honeywell2D);
            await Task.Delay(100);
            BarcodeReader.Simulate("dcs.scanner.imager", "9506000134352", "EAN13");
            await MainThreadDone();
            // With default settings the EAN13 read is dropped before it reaches the listener.
            Assert.Empty(reads);

            settings.AddOrUpdateSetting("Enable1DSymbology", bool.TrueString);
            // Reconnects so the scanner is set up again after the setting change.
            Connect(ScannerType.Honeywell2D);
            await Task.Delay(100);
            BarcodeReader.Simulate("dcs.scanner.imager", "9506000134352", "EAN13");
            await MainThreadDone();
            // reads was still empty after the first read, so its single entry is the second read.
            Assert.Equal("EAN13", Assert.Single(reads).TypeData);
        }
    }
}
