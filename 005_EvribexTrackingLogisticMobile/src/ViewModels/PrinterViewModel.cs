/*
 * Backs the page that adds or edits one stored printer. Initialize loads an existing printer from
 * PrinterSettingsService and switches to edit mode; otherwise the field defaults describe a new
 * TCP printer. The user's choices sit in bindable properties, and changing the printer type or the
 * Low Energy flag sets FilterChanged so a new discovery is due. DiscoverPrinters fills
 * AvailableBluetoothPrinters, DoSave builds a TcpPrinter or BluetoothPrinter from the fields and
 * adds or updates it, and the save, cancel and delete commands pop the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer;
using Evribex.Tracking.Logistic.Mobile.Images;
using Evribex.Tracking.Logistic.Mobile.Printer;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.ViewModels
{
    /// <summary>
    /// Adds, edits and deletes a printer of the printer settings; Bluetooth printers are found by discovery.
    /// </summary>
    public class PrinterViewModel : BasePageViewModel
    {
        private readonly PrinterSettingsService printerSettingsService;
        private readonly IPrinterService printerService;
        /// <summary>
        /// Id of the printer being edited; it stays null in add mode, which makes DoSave create a
        /// new id.
        /// </summary>
        private string printerId;
        private OperationMode operationMode;
        private PrinterType printerType = PrinterType.Tcp;
        private string name;
        private string address;
        /// <summary>
        /// Port proposed for a new TCP printer; Initialize overwrites it when editing.
        /// </summary>
        private int port = 6101;
        private bool isZebraPrinter = true;
        private bool isDefault;
        private bool useBluetoothLowEnergy;
        private bool discoveringPrinter;
        private BluetoothPrinter selectedBluetoothPrinter;
        /// <summary>
        /// DiscoverPrinters replaces this collection as a whole, so the setter raises the change
        /// the bound list follows.
        /// </summary>
        private ObservableCollection<BluetoothPrinter> availableBluetoothPrinters = new ObservableCollection<BluetoothPrinter>();

        public PrinterViewModel(ILogger<PrinterViewModel> logger, PrinterSettingsService printerSettingsService, IPrinterService printerService)
            : base(logger)
        {
            this.printerSettingsService = printerSettingsService;
            this.printerService = printerService;
            CancelCommand = new SimpleCommand(DoCancel);
            SaveCommand = new SimpleCommand(DoSave);
            DeleteCommand = new SimpleCommand(DoDelete);
            BluetoothSelectedCommand = new SimpleCommand(() => PrinterType = PrinterType.Bluetooth);
            TcpSelectedCommand = new SimpleCommand(() => PrinterType = PrinterType.Tcp);
            BluetoothPrinterDiscoveryCommand = new SimpleCommand(DiscoverPrinters);
            CloseImage = CachedImageSource.GetCachedImageSource(ImageConstants.CloseImage);
            CheckImage = CachedImageSource.GetCachedImageSource(ImageConstants.CheckImage);
        }

        /// <summary>
        /// In add mode the title is a fixed resource text, otherwise the printer's name.
        /// </summary>
        public string Title => OperationMode == OperationMode.Add ? Resources.Printer_AddPrinter : Name;

        public OperationMode OperationMode
        {
            get => operationMode;
            // ShowDeleteButton depends on the mode, so its change is raised together with the
            // mode's.
            set => SetProperty(ref operationMode, value, onChanged: () => RaisePropertyChanged(nameof(ShowDeleteButton)));
        }

        public PrinterType PrinterType
        {
            get => printerType;
            set => SetProperty(ref printerType, value, onChanged: () => FilterChanged = true);
        }

        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        public string Address
        {
            get => address;
            set => SetProperty(ref address, value);
        }

        public int Port
        {
            get => port;
            set => SetProperty(ref port, value);
        }

        public bool IsZebraPrinter
        {
            get => isZebraPrinter;
            set => SetProperty(ref isZebraPrinter, value);
        }

        public bool IsDefault
        {
            get => isDefault;
            set => SetProperty(ref isDefault, value);
        }

        public bool UseBluetoothLowEnergy
        {
            get => useBluetoothLowEnergy;
            set => SetProperty(ref useBluetoothLowEnergy, value, onChanged: () => FilterChanged = true);
        }

        public bool IsBluetoothLowEnergySupported => Device.RuntimePlatform == Device.Android;

        public bool ShowDeleteButton => OperationMode == OperationMode.Edit;

        /// <summary>
        /// Set when the printer type or protocol changed since the last discovery.
        /// </summary>
        public bool FilterChanged { get; set; } = true;

        public bool DiscoveringPrinter
        {
            get => discoveringPrinter;
            set => SetProperty(ref discoveringPrinter, value);
        }

        public BluetoothPrinter SelectedBluetoothPrinter
        {
            get => selectedBluetoothPrinter;
            // The picked printer's name fills Name only while Name is still null, so a typed or
            // loaded name is kept.
            set => SetProperty(ref selectedBluetoothPrinter, value, onChanged: () => Name ??= value?.Name);
        }

        public ObservableCollection<BluetoothPrinter> AvailableBluetoothPrinters
        {
            get => availableBluetoothPrinters;
            set => SetProperty(ref availableBluetoothPrinters, value);
        }

        public SimpleCommand CancelCommand { get; }

        public SimpleCommand SaveCommand { get; }

        public SimpleCommand DeleteCommand { get; }

        public SimpleCommand BluetoothSelectedCommand { get; }

        public SimpleCommand TcpSelectedCommand { get; }

        public SimpleCommand BluetoothPrinterDiscoveryCommand { get; }

        public ImageSource CloseImage { get; }

        public ImageSource CheckImage { get; }

        /// <summary>
        /// Edits the printer with this id; without one a printer is added.
        /// </summary>
        public void Initialize(string id)
        {
            // An id with no match, null included, leaves the model in its add-mode defaults.
            IPrinter printer = printerSettingsService.Printers.FirstOrDefault(p => p.Id == id);
            if (printer == null)
                return;
            printerId = printer.Id;
            OperationMode = OperationMode.Edit;
            // The concrete class decides the type: any printer that is not a BluetoothPrinter is
            // shown as TCP.
            PrinterType = printer is BluetoothPrinter ? PrinterType.Bluetooth : PrinterType.Tcp;
            Name = printer.Name;
            Address = printer.Address;
            Port = printer.Port;
            IsZebraPrinter = printer.IsZebraPrinter;
            IsDefault = printer.IsDefault;
            UseBluetoothLowEnergy = printer.BluetoothLowEnergy;
            // Neither the OperationMode nor the Name setter raises Title's change, so it is raised
            // once after both are set.
            RaisePropertyChanged(nameof(Title));
        }

        /// <summary>
        /// Lists the Bluetooth printers around: Bluetooth Low Energy ones as the manager lists them, the others as
        /// discovery finds them.
        /// </summary>
        public void DiscoverPrinters()
        {
            // Discovery needs the BasePrinterManager behind IPrinterService; with any other
            // implementation the command does nothing.
            if (!(printerService is BasePrinterManager printerManager))
                return;
            FilterChanged = false;
            if (UseBluetoothLowEnergy)
            {
                // Low Energy printers come from the manager's list at once, with no discovery
                // running, so DiscoveringPrinter is not set.
                AvailableBluetoothPrinters = new ObservableCollection<BluetoothPrinter>(printerManager.GetPrintersList(true));
                return;
            }
            // For classic Bluetooth the list starts empty and DiscoveringPrinter is set; nothing
            // in this class sets it back, which is left to the handler given this view model.
            AvailableBluetoothPrinters = new ObservableCollection<BluetoothPrinter>();
            DiscoveringPrinter = true;
            printerManager.FindBluetoothPrinters(new DiscoveryHandlerImplementation(this));
        }

        private async void DoSave()
        {
            // A Bluetooth printer takes the address of the printer picked from discovery, falling
            // back to the typed Address; only a TCP printer gets a port.
            IPrinter printer = PrinterType == PrinterType.Tcp
                ? new TcpPrinter { Address = Address, Port = Port }
                : new BluetoothPrinter { Address = SelectedBluetoothPrinter?.Address ?? Address, BluetoothLowEnergy = UseBluetoothLowEnergy };
            // Editing keeps the stored id so the update targets the same printer; a new printer
            // gets a fresh GUID.
            printer.Id = printerId ?? Guid.NewGuid().ToString();
            printer.Name = Name;
            printer.IsDefault = IsDefault;
            printer.IsZebraPrinter = IsZebraPrinter;
            // When the settings service reports that saving failed the page stays open and the
            // user can change the fields.
            bool saved = OperationMode == OperationMode.Edit ? printerSettingsService.UpdatePrinter(printer) : printerSettingsService.AddPrinter(printer);
            if (saved)
                await NavigationService.Pop();
        }

        private async void DoCancel()
        {
            await NavigationService.Pop();
        }

        private async void DoDelete()
        {
            // The delete button shows only in edit mode, where printerId holds the id Initialize
            // loaded.
            printerSettingsService.DeletePrinter(printerId);
            await NavigationService.Pop();
        }
    }
}
