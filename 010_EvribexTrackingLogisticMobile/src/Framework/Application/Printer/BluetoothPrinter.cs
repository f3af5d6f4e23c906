/*
 * Describes a Bluetooth printer entry that PrinterSettingsService stores as JSON; the PrinterType
 * string is what PrinterConverter reads to rebuild this class on load. The Zebra and Bluetooth LE
 * flags choose both the picker label and the icon, and the Zebra flag is checked first in both
 * places.
 */
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer
{
    public class BluetoothPrinter : IPrinter
    {
        public string PrinterType => "BluetoothPrinter";

        public string Id { get; set; }

        /// <summary>
        /// Zebra takes precedence over LE: a printer named "Lab" with both flags set shows "Lab
        /// (Zebra SDK)", and only a non-Zebra LE printer shows "Lab (BT LE)".
        /// </summary>
        public string PickerName
        {
            get
            {
                if (IsZebraPrinter)
                {
                    return Name + " (Zebra SDK)";
                }
                if (BluetoothLowEnergy)
                {
                    return Name + " (BT LE)";
                }
                return Name + " (BT)";
            }
        }

        public string Name { get; set; }

        public string Address { get; set; }

        public int Port { get; set; }

        public bool IsDefault { get; set; }

        /// <summary>
        /// Defaults to true, so a new printer, or one read from JSON that lacks this property,
        /// counts as Zebra and never shows the LE label or icon.
        /// </summary>
        public bool IsZebraPrinter { get; set; } = true;

        public bool BluetoothLowEnergy { get; set; }

        public bool IsConnected()
        {
            return false;
        }

        /// <summary>
        /// Kept out of JSON; the image is built from an embedded resource on each read, using the
        /// same flag order as PickerName.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public ImageSource ImagePath
        {
            get
            {
                if (IsZebraPrinter)
                {

                    return ImageSource.FromResource("Evribex.Tracking.Logistic.Mobile.Printing.Icons.Zebra.png");
                }
                if(BluetoothLowEnergy)
                {
                    return ImageSource.FromResource("Evribex.Tracking.Logistic.Mobile.Printing.Icons.BluetoothLe.png");
                }
                else
                {
                    return ImageSource.FromResource("Evribex.Tracking.Logistic.Mobile.Printing.Icons.Bluetooth.png");
                }
            }
        }
    }
}
