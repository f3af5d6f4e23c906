/*
 * Shows the device's options and lets the user edit and then save or discard them. The constructor
 * copies the current values from the settings file, the scanner manager and the application
 * context into bindable properties. Finish writes every property back to the settings file, saves
 * it, puts the values in force in the context and returns to the root page. Cancel asks for
 * confirmation and leaves without writing anything. The other commands act at once: database
 * clean-up, resending finalized events, a database file copy, and unregistering after a password
 * check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Extensions;
using Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Images;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.Services;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
using ApplicationContext = Evribex.Tracking.Logistic.Mobile.Application.ApplicationContext;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// The settings screen: the device's options (kept in the settings file and in force once saved), its printers,
    /// database clean-up, a new transmission of the events, a database backup, and unregistering the device.
    /// </summary>
    public class SettingsViewModel : BasePageViewModelWithUnregisterDevice
    {
        /// <summary>
        /// Supplies the printer list that Printers exposes; adding and editing printers happens on
        /// the pushed PrinterViewModel.
        /// </summary>
        private readonly PrinterSettingsService printerSettingsService;
        private readonly DatabaseCleanUpService databaseCleanUpService;
        private readonly IStorageService storageService;
        /// <summary>
        /// Backing field so that the setter can also raise a change for IsIpAddressRequired.
        /// </summary>
        private object selectedScanEngine;

        public SettingsViewModel(IAppSettingsManager appSettings, ILogger<SettingsViewModel> logger, IFacadeService httpService, IScannerManager scannerManager,
            EnrollmentService enrollmentService, IScannerInfo scannerInfo, PrinterSettingsService printerSettingsService,
            DatabaseCleanUpService databaseCleanUpService, IStorageService storageService)
            : base(appSettings, logger, httpService, scannerManager, enrollmentService, scannerInfo)
        {
            this.printerSettingsService = printerSettingsService;
            this.databaseCleanUpService = databaseCleanUpService;
            this.storageService = storageService;
            ScanEngineList = scannerInfo.GetAvailableScanEngines();
            SelectedLanguage = ApplicationContext.ApplicationLanguage;
            // Starts from the scanner that is connected now, not from a stored setting; DoFinish
            // compares the selection against the same source to decide whether to reconnect.
            selectedScanEngine = ScannerManager.CurrentScanner.GetScannerType();
            // Empty when the key was never saved; DoFinish writes an empty string back in place of
            // null, so the key never holds null.
            CameraNetworkAddress = Settings.Value("CameraNetworkAddress", string.Empty);
            SelectedScanNotification = ApplicationContext.ScannerNotification;
            DoubleScanNotificationSetting = ApplicationContext.DoubleScanNotfication;
            // The default "Portrait" matches a key of ScreenOrientationList, so the picker shows a
            // selection even on first use.
            SelectedScreenOrientation = Settings.Value("ScreenOrientation", "Portrait");
            HideUnitTypeSetting = ApplicationContext.HideUnitTypeIcon;
            // Read from AppContext rather than ApplicationContext; DoFinish writes the mode back
            // to the same place.
            SelectedCodeCountingMode = AppContext.CodeCountingMode;
            AutoJumpToNextScreenSetting = ApplicationContext.AutoJumpToNextScreen;
            DisableCleanupOnDockSetting = ApplicationContext.DisableCleanupOnDock;
            CancelCommand = new SimpleCommand(DoCancel);
            FinishCommand = new SimpleCommand(DoFinish);
            AddPrinterCommand = new SimpleCommand(DoAddPrinter);
            // The bound parameter is the printer's id; the pushed page is initialized with it,
            // while AddPrinterCommand pushes the same page with no id.
            EditPrinterCommand = new Command<string>(id => NavigationService.Push<PrinterViewModel>(init: vm => vm.Initialize(id)));
            CleanUpDatabaseCommand = new SimpleCommand(DoCleanUpDatabase);
            ResetTransmissionDataCommand = new SimpleCommand(DoResetTransmissionData);
            ProcessDbBackupCommand = new SimpleCommand(DoProcessDbBackup);
            ExportDatabaseCommand = new SimpleCommand(() => { });
            UnregisterCommand = new SimpleCommand(DoUnregister);
            CloseImage = CachedImageSource.GetCachedImageSource(ImageConstants.CloseImage);
            CheckImage = CachedImageSource.GetCachedImageSource(ImageConstants.CheckImage);
        }

        public IEnumerable<IPrinter> Printers => printerSettingsService.Printers;

        /// <summary>
        /// Key and value are both the enum name, so a selection's ToString() is the name that
        /// DoFinish stores as the screen language.
        /// </summary>
        public IDictionary LanguageList { get; } = Enum.GetNames(typeof(Languages)).ToDictionary(l => l, l => l);

        public object SelectedLanguage { get; set; }

        public IDictionary ScanEngineList { get; }

        public object SelectedScanEngine
        {
            get => selectedScanEngine;
            set
            {
                // SetProperty returns true only when the value really changed, so
                // IsIpAddressRequired is re-evaluated only then.
                if (SetProperty(ref selectedScanEngine, value))
                    RaisePropertyChanged(nameof(IsIpAddressRequired));
            }
        }

        public bool IsConfigListAvailable => false;

        public IDictionary ScanEngineConfigList { get; } = new Dictionary<string, string>();

        public object SelectedScanEngineConfig { get; set; }

        /// <summary>
        /// A DataMan reader is reached over the network.
        /// </summary>
        public bool IsIpAddressRequired => SelectedScanEngine is ScannerType type && type == ScannerType.COGNEX_DATAMANDEVICE;

        public string CameraNetworkAddress { get; set; }

        /// <summary>
        /// Keyed by the enum values themselves, so SelectedScanNotification holds a
        /// ScannerNotifications value that DoFinish can pattern-match; the names are only for
        /// display.
        /// </summary>
        public IDictionary ScanNotificationList { get; } = Enum.GetValues(typeof(ScannerNotifications)).Cast<ScannerNotifications>().ToDictionary(n => n, n => n.ToString());

        public object SelectedScanNotification { get; set; }

        public bool DoubleScanNotificationSetting { get; set; }

        public IDictionary ScreenOrientationList { get; } = new Dictionary<string, string> { { "Portrait", "Portrait" }, { "Landscape", "Landscape" } };

        public object SelectedScreenOrientation { get; set; }

        public bool HideUnitTypeSetting { get; set; }

        public bool CanChangeCodeCounting => true;

        /// <summary>
        /// Keyed by enum value, like the notification list, so DoFinish can match the selection as
        /// CodeCountingModes.
        /// </summary>
        public IDictionary CodeCountingModeList { get; } = Enum.GetValues(typeof(CodeCountingModes)).Cast<CodeCountingModes>().ToDictionary(m => m, m => m.ToString());

        public object SelectedCodeCountingMode { get; set; }

        public bool AutoJumpToNextScreenSetting { get; set; }

        public bool DisableCleanupOnDockSetting { get; set; }

        public bool CanProcessBackup => true;

        public bool CanExportDatabase => false;

        public SimpleCommand CancelCommand { get; }

        public SimpleCommand FinishCommand { get; }

        public SimpleCommand AddPrinterCommand { get; }

        public Command<string> EditPrinterCommand { get; }

        public SimpleCommand CleanUpDatabaseCommand { get; }

        public SimpleCommand ResetTransmissionDataCommand { get; }

        public SimpleCommand ProcessDbBackupCommand { get; }

        public SimpleCommand ExportDatabaseCommand { get; }

        public SimpleCommand UnregisterCommand { get; }

        public ImageSource CloseImage { get; }

        public ImageSource CheckImage { get; }

        public Task<bool> ConfirmUndoChanges()
        {
            // The body's "{0}" placeholder is filled with the settings screen's title.
            return NavigationService.Confirm(Resources.MessageBox_ConfirmationTitle, Resources.DynamicProperty_CancelConfirmationBody.Replace("{0}", Resources.Settings_Title), Resources.Yes, Resources.No);
        }

        private async void DoCancel()
        {
            // Nothing has been written yet: the edits live only in this view model, so leaving the
            // page discards them.
            if (await ConfirmUndoChanges())
                await NavigationService.PopToRoot();
        }

        /// <summary>
        /// Saves every option to the settings file and puts it in force.
        /// </summary>
        private async void DoFinish()
        {
            // Each option is stored as a string; a null selection stores null, and booleans are
            // stored as "True" or "False".
            Settings.AddOrUpdateSetting("ScreenLanguageSetting", SelectedLanguage?.ToString());
            Settings.AddOrUpdateSetting("CameraNetworkAddress", CameraNetworkAddress ?? string.Empty);
            Settings.AddOrUpdateSetting("ScannerNotification", SelectedScanNotification?.ToString());
            Settings.AddOrUpdateSetting("DoubleScanNotificationSetting", DoubleScanNotificationSetting.ToString());
            Settings.AddOrUpdateSetting("ScreenOrientation", SelectedScreenOrientation?.ToString());
            Settings.AddOrUpdateSetting("HideUnitTypeSetting", HideUnitTypeSetting.ToString());
            Settings.AddOrUpdateSetting("CodeCountingMode", SelectedCodeCountingMode?.ToString());
            Settings.AddOrUpdateSetting("AutoJumpToNextScreen", AutoJumpToNextScreenSetting.ToString());
            Settings.AddOrUpdateSetting("DisableCleanupOnDockSetting", DisableCleanupOnDockSetting.ToString());
            // Reconnects only when a ScannerType is selected and differs from the connected
            // scanner; both decoder keys then get the same engine name.
            if (SelectedScanEngine is ScannerType engine && engine != ScannerManager.CurrentScanner.GetScannerType())
            {
                ScannerManager.InitializeScanner(engine).Connect();
                Settings.AddOrUpdateSetting("ScannerDecoder", engine.ToString());
                Settings.AddOrUpdateSetting("ScanOperationScannerDecoder", engine.ToString());
            }
            // Saved before the context changes below; screen orientation and camera address go
            // only to the file, as this method gives them no context field.
            Settings.SaveSettings();

            ApplicationContext.ApplicationLanguage = SelectedLanguage?.ToString();
            ApplicationContext.ScannerNotification = SelectedScanNotification is ScannerNotifications notification ? notification : ScannerNotifications.Beep;
            ApplicationContext.DoubleScanNotfication = DoubleScanNotificationSetting;
            ApplicationContext.HideUnitTypeIcon = HideUnitTypeSetting;
            AppContext.CodeCountingMode = SelectedCodeCountingMode is CodeCountingModes mode ? mode : CodeCountingModes.Decoded;
            ApplicationContext.AutoJumpToNextScreen = AutoJumpToNextScreenSetting;
            ApplicationContext.DisableCleanupOnDock = DisableCleanupOnDockSetting;
            await NavigationService.PopToRoot();
        }

        private async void DoAddPrinter()
        {
            await NavigationService.Push<PrinterViewModel>();
        }

        private async void DoCleanUpDatabase()
        {
            // Answering No returns before any data is touched.
            if (!await NavigationService.Confirm(Resources.MessageBox_ConfirmationTitle, Resources.Settings_CleanupButton, Resources.Yes, Resources.No))
                return;
            // The dialog is handed to the clean-up so that it can report progress, and it is
            // disposed when this method ends, after the background task has finished.
            using var dialog = PopupDialogs.ShowProgressDialog(Resources.DbCleanup_Running);
            await Task.Run(() => databaseCleanUpService.CleanUpData(dialog, true));
        }

        /// <summary>
        /// Every finalized event is sent to the server again at the next synchronization.
        /// </summary>
        private async void DoResetTransmissionData()
        {
            if (!await NavigationService.Confirm(Resources.MessageBox_ConfirmationTitle, Resources.Settings_ResetTransmissionData, Resources.Yes, Resources.No))
                return;
            // All changes go in one write transaction; the query is copied to a list first so the
            // loop walks a fixed set while objects change.
            await AppContext.Realm.WriteAsync(() =>
            {
                foreach (REvent evt in AppContext.Realm.All<REvent>().Where(e => e.Finalized).ToList())
                    evt.SyncState = SyncState.NotSynced;
            });
        }

        /// <summary>
        /// A copy of the database in the data folder (Briveria_&lt;date&gt;.realm, the file the menu's restore reads).
        /// </summary>
        private async void DoProcessDbBackup()
        {
            // The name carries the local time down to the second, and the copy goes into the same
            // data folder as the live database.
            string backup = Path.Combine(storageService.GetDataFolderPath(), $"Briveria_{DateTime.Now:yyyyMMddHHmmss}.realm");
            await FileHelper.CopyFileAsync(storageService.GetRealmPath(), backup);
            // The message body is the backup's full path, so the user can see where the file went.
            UIService.MessageBox(Resources.Settings_ProcessDbBackup, backup, Resources.Button_Close);
        }

        /// <summary>
        /// Unregistering wipes the device's data: it needs the settings password.
        /// </summary>
        private async void DoUnregister()
        {
            // DisplayPromptAsync returns null when the Close button dismisses the prompt.
            string password = await Xamarin.Forms.Application.Current.MainPage.DisplayPromptAsync(Resources.Settings_UnregisterDevice,
                Resources.Enrollment_CancelConfirmationUnregister, Resources.Button_Confirm, Resources.Button_Close);
            if (password == null)
                return;
            // The typed password is encrypted and compared with the stored encrypted value; a
            // mismatch shows an error and the device stays registered.
            if (PasswordEncryptor.Encrypt(password) != ApplicationContext.SettingsPassword)
            {
                UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.Settings_UnregisterDevice, Resources.Button_Close);
                return;
            }
            await UnregisterDevice(true);
        }
    }
}
