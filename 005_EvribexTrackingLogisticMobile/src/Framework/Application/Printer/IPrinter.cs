using System.Collections.Generic;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Printer;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer
{
    /// <summary>
    /// A label printer the user set up, reached over Bluetooth or TCP.
    /// </summary>
    public interface IPrinter
    {
        string Id { get; set; }
        string Name { get; set; }
        string Address { get; set; }
        int Port { get; set; }
        bool IsDefault { get; set; }
        bool IsZebraPrinter { get; set; }
        bool BluetoothLowEnergy { get; set; }
        string PrinterType { get; }
        string PickerName { get; }
        ImageSource ImagePath { get; }
        bool IsConnected();
    }

    /// <summary>
    /// Prints labels on a printer.
    /// </summary>
    public interface IPrinterService
    {
        Task<PrinterResult> PrintLabel(IPrinter printer, string zplData, List<LabelProperty> barcodesToPrint);

        /// <summary>
        /// Tells the user what went wrong; true when the print succeeded.
        /// </summary>
        bool ManagePrintResult(PrinterResult printResult);
    }
}
