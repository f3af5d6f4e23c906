/*
 * Exercises label printing and printer settings: a PrinterDevice on the loopback address receives
 * a label from AndroidPrinterManager and leaves it as a file, a PrinterSettingsService meets a
 * settings file it cannot parse, and a print without a printer reports its error code.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evribex.PrinterStandIn;
using Evribex.Tracking.Logistic.Mobile.Droid.Printer;
using Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer;
using Evribex.Tracking.Logistic.Mobile.Printer;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Evribex.Tests.Mobile
{
    public class PrintingTests : AppDataTest
    {
        [Fact]
        public async Task AnSsccLabelReachesTheNetworkPrinter()
        {
            var labels = Path.Combine(AppData, "labels");
            // Port 0 lets the operating system pick a free port, which is read back through
            // device.Port.
            using var device = new PrinterDevice(0, labels);
            device.Start();
            var printers = new AndroidPrinterManager(NullLogger<AndroidPrinterManager>.Instance, null);

            // The {SSCC} placeholder must be replaced by the matching BarcodeProperties value,
            // which the last assertion finds between ^FD and ^FS.
            var result = await printers.PrintLabel(new TcpPrinter { Name = "Dock", Address = "127.0.0.1", Port = device.Port }, "^XA^FO50,50^BCN,100,Y,N,N^FD{SSCC}^FS^XZ",
                new List<LabelProperty> { new LabelProperty { Barcode = "106141410000000019", BarcodeProperties = { ["{SSCC}"] = "106141410000000019" } } });
            // Delivery is asynchronous, so the folder is polled up to 50 times at 50 ms, about 2.5
            // seconds, and Single then requires exactly one label file.
            for (var i = 0; i < 50 && !Directory.EnumerateFiles(labels).Any(); i++) await Task.Delay(50);

            Assert.False(result.HasError);
            Assert.Contains("^FD106141410000000019^FS", File.ReadAllText(Directory.EnumerateFiles(labels).Single()));
        }

        [Fact]
        public void APrinterAddedOverAnUnreadableSettingsFileLeavesThatFileAside()
        {
            var settings = new PrinterSettingsService(Storage, null);
            var file = Path.Combine(Storage.GetConfigFolderPath(), "printersettings.config");
            File.WriteAllText(file, "[{\"Name\":\"Truck\"");

            Assert.True(settings.AddPrinter(new TcpPrinter { Name = "Dock", Address = "127.0.0.1", Port = 6101 }));

            Assert.Equal("Dock", settings.Printers.Single().Name);
            // The text that could not be parsed must survive in some file of the config folder.
            Assert.Contains(Directory.EnumerateFiles(Storage.GetConfigFolderPath()), f => File.ReadAllText(f) == "[{\"Name\":\"Truck\"");
        }

        [Fact]
        public async Task PrintingWithoutAPrinterSaysNoPrinterIsSelected()
        {
            var result = await new AndroidPrinterManager(NullLogger<AndroidPrinterManager>.Instance, null).PrintLabel(null, "^XA^XZ", new List<LabelProperty>());

            Assert.Equal(BluetoothPrintError.NoPrinterSelected, result.ErrorCode);
        }
    }
}
