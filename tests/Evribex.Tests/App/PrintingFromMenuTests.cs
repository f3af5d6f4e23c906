/*
 * Drives the app through its text commands to add printers in the settings and to print an SSCC
 * label from the menu. Results are checked in the screen text, in the label files on disk and in
 * the Realm store. Each test starts from an enrolled device that AppStartTest provides. The first
 * test also runs a PrinterDevice that writes each label it receives into a folder under the app
 * data.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Evribex.PrinterStandIn;
using Evribex.Tracking.Logistic.Mobile.Model;
using Microsoft.Extensions.DependencyInjection;
using Evribex.Tracking.Logistic.Mobile;
using Xunit;

namespace Evribex.Tests.App
{
    /// <summary>
    /// A network printer added in the settings, and an SSCC label printed from the menu to the printer stand-in.
    /// </summary>
    public class PrintingFromMenuTests : AppStartTest
    {
        [Fact]
        public void APrinterAddedInTheSettingsPrintsAnSsccLabelOfTheDevicesRange()
        {
            string labels = Path.Combine(AppData, "labels");
            // The printer runs before the app starts, so its Port is known when the TCP printer
            // form is filled in below.
            using var printer = new PrinterDevice(0, labels);
            printer.Start();
            StartEnrolled();
            Device.Command("tap Settings");
            Device.Command("tap Add printer");
            Device.Command("tap Tcp");
            Device.Command("type Name = Dock printer");
            Device.Command("type Ip address = 127.0.0.1");
            Device.Command($"type Port address = {printer.Port}");
            Device.Command("tap CheckTick");
            Device.Command("tap CheckTick");

            // Restarting the app shows that the printer was stored, not only held by the running
            // view.
            Start();
            Assert.Contains("Dock printer", Device.Command("tap Settings"));
            Device.Command("back");
            Device.Command("answer Yes");

            Device.Command("tap Label print");
            Assert.Contains("{Printer: Dock printer (TCP)}", Device.Command("tap Label print sscc"));
            Device.Command("tap Request print label");
            // The label arrives over TCP after the tap returns, so the loop waits up to 50 × 100
            // ms = 5 s for the folder. If the folder never appears, the file enumeration below
            // throws.
            for (int i = 0; i < 50 && !Directory.Exists(labels); i++) Thread.Sleep(100);

            // The label holds one of the device's SSCC codes, and that code is used up.
            string printed = System.Text.RegularExpressions.Regex.Match(File.ReadAllText(Directory.EnumerateFiles(labels).Single()), @"\^FD(\d{18})\^FS").Groups[1].Value;
            using var realm = Device.Services.GetRequiredService<RealmGate>().GetInstance();
            // Single() also requires exactly one label file, and the regex takes the 18 digits
            // between the ^FD and ^FS markers. Finding four codes left, with none of them the
            // printed one, shows that printing consumed one code.
            Assert.StartsWith("10614141", printed);
            Assert.Null(realm.Find<RSsccCode>(printed));
            Assert.Equal(4, realm.All<RSsccCode>().Count());
        }

        [Fact]
        public void ABluetoothPrinterIsFoundByDiscoveryAndAdded()
        {
            // The discovered printer is added to Config before the device starts, so discovery can
            // list it by name.
            Config.BluetoothPrinters.Add(new("AC:3F:A4:00:00:01", "Truck printer", "127.0.0.1", 6101));
            StartEnrolled();
            Device.Command("tap Settings");
            Device.Command("tap Add printer");
            Device.Command("tap Bluetooth");
            Device.Command("tap Select printer");
            Device.Command("type Select printer = Truck printer");
            // The settings screen returned by the confirm tap must show both the printer's name
            // and its MAC address.
            string settings = Device.Command("tap CheckTick");
            Assert.Contains("Truck printer", settings);
            Assert.Contains("AC:3F:A4:00:00:01", settings);
        }

        [Fact]
        public void WithoutAPrinterTheLabelCannotBePrinted()
        {
            // A freshly enrolled device has no printer, so the print request button is shown
            // disabled.
            StartEnrolled();
            Device.Command("tap Label print");
            Assert.Contains("[Request print label] (disabled)", Device.Command("tap Label print sscc"));
        }
    }
}
