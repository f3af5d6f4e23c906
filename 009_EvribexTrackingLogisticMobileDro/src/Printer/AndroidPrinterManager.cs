/*
 * Finds Bluetooth printers and sends label text to one of them on the Android head, through the
 * Zebra SDK. GetPrintersList runs discovery through FindBluetoothPrinters into the private
 * Collector and maps each found printer to a BluetoothPrinter. BluetoothPrint opens a new
 * connection from GetBluetoothConnection for each label and turns a connection failure into a
 * result code instead of an exception.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer;
using Evribex.Tracking.Logistic.Mobile.Printer;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.Logging;
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Discovery;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Printer
{
    /// <summary>
    /// The printer service of the Android head: Bluetooth printers are found and reached through the Zebra SDK.
    /// </summary>
    public class AndroidPrinterManager : BasePrinterManager
    {
        public AndroidPrinterManager(ILogger<AndroidPrinterManager> logger, IFormsInteractionService formsInteractionService)
            : base(logger, formsInteractionService)
        {
        }

        /// <summary>The paired printers in range; the SDK finds no low-energy printer apart from these.</summary>
        public override List<BluetoothPrinter> GetPrintersList(bool lowEnergyProtocol)
        {
            // Gathers what discovery reports; its list is read as soon as FindBluetoothPrinters
            // returns, so it holds the printers reported up to then.
            var found = new Collector();
            FindBluetoothPrinters(found);
            // The MAC address serves as Id and Address, and as the name when discovery gives no
            // FRIENDLY_NAME entry; the low-energy flag is copied from the argument, not detected.
            return found.Printers.Select(p => new BluetoothPrinter
            {
                Id = p.Address,
                Address = p.Address,
                Name = p.DiscoveryDataMap.TryGetValue("FRIENDLY_NAME", out var name) ? name : p.Address,
                BluetoothLowEnergy = lowEnergyProtocol
            }).ToList();
        }

        public override Connection GetBluetoothConnection(string macAddress) => new BluetoothConnection(macAddress);

        public override void FindBluetoothPrinters(DiscoveryHandler discoveryHandler) =>
            BluetoothDiscoverer.FindPrinters(global::Android.App.Application.Context, discoveryHandler);

        /// <summary>
        /// Runs on the thread pool. Only a ConnectionException becomes a failed result; any other
        /// exception faults the returned task. The label text goes out as its UTF-8 bytes in one
        /// write.
        /// </summary>
        public override Task<BluetoothPrintResult> BluetoothPrint(BluetoothPrinter bluetoothPrinter, string labelData) => Task.Run(() =>
        {
            var connection = GetBluetoothConnection(bluetoothPrinter.Address);
            try
            {
                connection.Open();
                connection.Write(Encoding.UTF8.GetBytes(labelData));
                return new BluetoothPrintResult { IsSuccess = true, ErrorCode = BluetoothPrintError.NoError };
            }
            catch (ConnectionException e)
            {
                Logger.LogWarning(e, "AndroidPrinterManager:BluetoothPrint: cannot reach the printer");
                return new BluetoothPrintResult { IsSuccess = false, ErrorCode = BluetoothPrintError.ConnectionError };
            }
            finally
            {
                // Runs on success and failure alike, including when Open threw.
                connection.Close();
            }
        });

        private sealed class Collector : DiscoveryHandler
        {
            public List<DiscoveredPrinter> Printers { get; } = new List<DiscoveredPrinter>();

            /// <summary>
            /// Discovery errors and the end of discovery are ignored; only found printers are kept.
            /// </summary>
            public void DiscoveryError(string message)
            {
            }

            public void DiscoveryFinished()
            {
            }

            public void FoundPrinter(DiscoveredPrinter printer) => Printers.Add(printer);
        }
    }
}
