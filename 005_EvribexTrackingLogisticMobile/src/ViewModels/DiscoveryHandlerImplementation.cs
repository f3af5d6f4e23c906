/*
 * Receives the Zebra SDK's printer discovery callbacks and forwards their results to a
 * PrinterViewModel. Each callback runs its work through Device.BeginInvokeOnMainThread, so the
 * view model's properties change on the main thread. Both the error and the finished callback
 * clear DiscoveringPrinter, which ends the discovery state either way. Each found printer is
 * appended as a BluetoothPrinter entry.
 */
using Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer;
using Serilog;
using Xamarin.Forms;
using Zebra.Sdk.Printer.Discovery;

namespace Evribex.Tracking.Logistic.Mobile.ViewModels
{
    public class DiscoveryHandlerImplementation : DiscoveryHandler
    {
        #region Fields

        private readonly PrinterViewModel printerViewModel;

        #endregion Fields

        // These methods are event call backs for the discovery process.
        // They are declared in the DiscoveryHandler Interface.
        public DiscoveryHandlerImplementation(PrinterViewModel viewModel)
        {
            printerViewModel = viewModel;
        }

        #region Methods

        public void DiscoveryError(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Log.Error("PrinterDiscoveryHandler.DiscoveryError {ERROR}", message);

                printerViewModel.DiscoveringPrinter = false;
            });
        }

        public void DiscoveryFinished()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Log.Debug("PrinterDiscoveryHandler.DiscoveryFinished Finished");

                printerViewModel.DiscoveringPrinter = false;
            });
        }

        /// <summary>
        /// A null printer is ignored. If the discovery data has no FRIENDLY_NAME entry, TryGetValue
        /// leaves the name null. The list is created on first use, and entries are added without
        /// checking for an existing address.
        /// </summary>
        public void FoundPrinter(DiscoveredPrinter printer)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (printer != null)
                {
                    printer.DiscoveryDataMap.TryGetValue("FRIENDLY_NAME", out string friendlyName);

                    if (printerViewModel.AvailableBluetoothPrinters == null)
                    {
                        printerViewModel.AvailableBluetoothPrinters = new System.Collections.ObjectModel.ObservableCollection<BluetoothPrinter>();
                    }

                    printerViewModel.AvailableBluetoothPrinters.Add(new BluetoothPrinter
                    {
                        Address = printer.Address,
                        Name = friendlyName
                    });
                }
            });
        }

        #endregion Methods
    }
}
