/*
 * Describes a network printer reached by address and port, stored alongside Bluetooth printers and
 * told apart on load by its PrinterType value; it always shows the Wifi icon and a " (TCP)" picker
 * suffix.
 */
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer
{
    public class TcpPrinter : IPrinter
    {
        public string PrinterType => "TcpPrinter";

        public string Id { get; set; }

        public string PickerName => Name + " (TCP)";

        public string Name { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// Used for a new printer, and kept when the stored JSON has no Port value.
        /// </summary>
        public int Port { get; set; } = 6101;

        public bool IsDefault { get; set; }

        public bool IsZebraPrinter { get; set; } = true;

        public bool BluetoothLowEnergy { get; set; }

        public bool IsConnected()
        {
            return false;
        }

        [Newtonsoft.Json.JsonIgnore]
        public ImageSource ImagePath => ImageSource.FromResource("Evribex.Tracking.Logistic.Mobile.Printing.Icons.Wifi.png");
    }
}
