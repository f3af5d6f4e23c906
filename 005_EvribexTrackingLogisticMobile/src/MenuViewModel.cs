/*
 * Drives the main menu page. It builds the menu of scan modes and commands, and turns docking and
 * charging changes into automatic syncs and database cleanups. A 20-second refresh loop updates
 * the footer and moves the menu into a must-sync or outdated-version mode when needed. It also
 * runs numbered post-migration steps on the local Realm store. Other view models and the sync
 * engine reach it through MessagingCenter messages subscribed in the constructor and removed in
 * Dispose. Those handlers share fields such as syncAfterEvent, the cleanup flags and
 * MenuOperationMode with the timer path.
 */
using Device = Xamarin.Forms.Device;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Geolocation;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.Scanner.Cognex;
using Evribex.Tracking.Logistic.Mobile.Services;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Microsoft.Extensions.Logging;
using Realms;
using Sentry;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Disposing this view model stops the refresh loop at its next tick, drops the six message
    /// subscriptions, unregisters from the specific-time synchronizer and unwires whichever docking
    /// event the constructor chose.
    /// </summary>
    public class MenuViewModel : BasePageViewModelWithHttpService, IDisposable
    {
        /// <summary>
        /// Period of the refresh timer created in ScheduleRefresh; every tick calls ScheduleTasks
        /// once, on top of the immediate call made when the loop starts.
        /// </summary>
        private const int SyncRefreshUpdateTimeInSeconds = 20;
        /// <summary>
        /// Invoked once per sync run: manual sync from the menu, sync before a scan in first-scan
        /// mode, sync after an event and the syncs inside RefreshDataBase.
        /// </summary>
        private readonly Func<SynchronizationEngine> syncEngineFactory;
        /// <summary>
        /// Written only by DetermineMenuOperationMode; anything other than Normal makes
        /// IsInMustSyncMode true and hides the dynamic menu items.
        /// </summary>
        public enum OperationModeEnum { Normal, MustSynchronize, OutdatedVersion };
        /// <summary>
        /// Cleanup worker shared by the docking and timer paths; its Cancelled flag is raised when
        /// a sync starts, when the device leaves the dock and from the progress dialog's cancel
        /// button.
        /// </summary>
        private readonly DatabaseCleanUpService dbCleanUp;
        /// <summary>
        /// Starts true but is overwritten from the enrollment service in the constructor before
        /// anything reads it.
        /// </summary>
        bool isDeviceEnrolled = true;

        /// <summary>
        /// Delay in seconds for ExecuteTestScanner's one-shot timer; one more second is added when
        /// a scan button is visible.
        /// </summary>
        public const int DOCS_FOR_SCANNER_TESTING = 2;
        /// <summary>
        /// Incremented on each test-scanner run and only written to the log.
        /// </summary>
        public int documentsForScannerTestingCounter;
        public int documentsForScannerTesting = DOCS_FOR_SCANNER_TESTING;
        /// <summary>
        /// Chooses which action ExecuteTestScanner fires; modes other than the three it handles
        /// fall back to Inventory.
        /// </summary>
        public ScanModes CurrentScanModes = ScanModes.Inventory;

        /// <summary>
        /// Constructor for the viewmodel that handles everything on the main menu page.
        /// </summary>
        /// <param name="appSettings"></param>
        /// <param name="geolocator"></param>
        /// <param name="logger"></param>
        /// <param name="httpService"></param>
        /// <param name="scannerManager"></param>
        /// <param name="enrollmentService"></param>
        /// <param name="syncEngineFactory"></param>
        /// <param name="appFooterViewModel"></param>
        /// <param name="synchronizationManager"></param>
        /// <param name="dbCleanUp"></param>
        public MenuViewModel(IAppSettingsManager appSettings, IGeolocator geolocator, ILogger<MenuViewModel> logger,
            IFacadeService httpService, IScannerManager scannerManager, EnrollmentService enrollmentService,
            Func<SynchronizationEngine> syncEngineFactory, AppFooterViewModel appFooterViewModel,
            Synchronizer synchronizationManager, DatabaseCleanUpService dbCleanUp)
            : base(logger, httpService)
        {
            Settings = appSettings;
            GeolocatorService = geolocator;
            ScannerManager = scannerManager;
            this.syncEngineFactory = syncEngineFactory;
            SyncManager = synchronizationManager;
            this.dbCleanUp = dbCleanUp;

            // Every setup step sits in one try so that any failure is logged under the constructor
            // tag and then rethrown to whoever resolves the view model.
            try
            {
                // The result later decides whether the Sentry scope gets device information.
                isDeviceEnrolled = enrollmentService.IsDeviceEnrolled();

                // The returned instance becomes Menu, so the EnableMenu subscription below and the
                // double-operation guards all act on the same object.
                Menu = PrepareMainMenu();

                // Starting undocked means the first docked report on the menu counts as a
                // transition, so ManageOnDockSync can trigger an automatic sync.
                IsOnCraddle = false;

                // AppFooter must be assigned before InitializeLayout runs further down, because
                // that method reads the footer's last sync date.
                AppFooter = appFooterViewModel;

                // A scanner of the cradle-event type reports docking through its own event; every
                // other case, including no scanner at all, infers docking from the battery power
                // source. Dispose repeats the same type test to unwire the matching handler.
                if (Scanner != null && Scanner.GetScannerType() == ScannerType.DataMan)
                {
                    Logger.LogInformation("MenuViewModel:contructor OnCraddleChangeEventHandler wired on the Menu...");
                    if (Scanner is IDataManManager dataManManager)
                    {
                        dataManManager.OnCraddleChange += OnCraddleChangeEventHandler;
                    }
                }
                else
                {
                    Logger.LogInformation("MenuViewModel:contructor Battery_BatteryInfoChanged wired on the Menu...");
                    Battery.BatteryInfoChanged += Battery_BatteryInfoChanged;
                }

                // Sent by the sync engine after a sync. When the device does not require a login,
                // the active user is cleared here, so UserName becomes empty. The Realm view and
                // device are refreshed before TLCode is re-raised, so the binding reads the synced
                // tracking location.
                MessagingCenter.Subscribe<SynchronizationEngine>(this, "RefreshMenu", sender =>
                {
                    if (!App.Current.Context.DeviceSettings.LoginRequired
                        && App.Current.Context.CurrentActiveUser != null)
                    {
                        App.Current.Context.CurrentActiveUser = null;
                    }

                    UpdateUserInformation();
                    AppContext.Realm.Refresh();
                    AppContext.RefreshDevice();
                    RaisePropertyChanged("TLCode");

                    // Only on iOS does this message also rebuild menu visibility and the transport
                    // and vehicle indicators.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        RefreshMenuItems(true);
                        UpdateScannerInformation();
                    }
                });

                // A sync that is starting stops any running cleanup and asks the refresh loop to
                // stop. The loop ends at its next tick because startTimer is now false.
                MessagingCenter.Subscribe<SynchronizationEngine>(this, "SynchronizationOnGoing", sender =>
                {
                    dbCleanUp.Cancelled = true;
                    ScheduleRefresh(false);
                });

                // Restarts the refresh loop and releases the hold on the sync timer, the same pair
                // of actions StartTimers always performs.
                MessagingCenter.Subscribe<SynchronizationResultViewModel>(this, "iOsMenuStartTimer",
                    sender => { StartTimers(); });

                // After a login or logout, both the displayed user name and the transport and
                // vehicle indicators are refreshed.
                MessagingCenter.Subscribe<LogInOutViewModel>(this, "RefreshUserName", sender =>
                {
                    UpdateUserInformation();
                    UpdateScannerInformation();
                });

                // NavigationToPreparationScreen sends false on this message to disable the menu
                // while an operation is open; any sender's bool is applied as is.
                MessagingCenter.Subscribe<DynamicMenuViewModel, bool>(this, "EnableMenu", (sender, args) => { Menu.Enabled = args; });

                // Only sets a flag; SyncAfterEvent consumes it the next time it is called.
                MessagingCenter.Subscribe<BaseOperationViewModel>(this, "ActivateSyncAfterEvent", sender => {
                    syncAfterEvent = true;
                });

                // Paired with StopSpecificTimeSynchronizer in Dispose.
                SyncManager.StartSpecificTimeSynchronizer(this);

                // Computes the initial MenuOperationMode without refreshing the menu items;
                // ScheduleTasks and the migration steps call RefreshMenuItems later.
                InitializeLayout();

                if (IsDeviceEnrolled)
                {
                    // Tags Sentry reports with device info; -1 is passed as the device id when
                    // there is no current device.
                    SentrySdk.ConfigureScope(scope =>
                    {
                        scope.User = Common.Services.Services.GetDeviceInfo(AppContext.CurrentDevice?.Id ?? -1, AppContext.DeviceCode);
                    });
                }

                // A media initialization failure is only reported to the user; construction still
                // completes.
                if (Scanner != null && !Scanner.MediaInitialized)
                {
                    UIService.MessageBox(
                        Resources.MessageBox_ErrorTitle,
                        Resources.Media_InitializationError,
                        buttonTitle: Resources.Button_Close);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, nameof(MenuViewModel) + ":constructor");
                throw;
            }
        }

        /// <summary>
        /// Read only by SwitchToImagerDecoder, for the decoder type setting.
        /// </summary>
        IAppSettingsManager Settings { get; }

        public bool IsDeviceEnrolled
        {
            get => isDeviceEnrolled;
            set => SetProperty(ref isDeviceEnrolled, value);
        }

        public DynamicMenuViewModel Menu { get; private set; }
        public AppFooterViewModel AppFooter { get; private set; }

        string enforceSyncModeLabel = string.Empty;
        public string EnforceSyncModeLabel
        {
            get => enforceSyncModeLabel;
            set => SetProperty(ref enforceSyncModeLabel, value);
        }

        /// <summary>
        /// Computed from AppContext on every read and never raised by a setter, so the RefreshMenu
        /// handler raises TLCode by name after a sync.
        /// </summary>
        public string TLCode => Helper.FormatTrackingLocationCode(AppContext.TrackingLocation?.Code, Resources.TLCode_NotDefined);

        bool _scannerBrandVisible;
        public bool ScannerBrandModeVisible
        {
            get => _scannerBrandVisible;
            set => SetProperty(ref _scannerBrandVisible, value);
        }

        string _trackingLocationBrandIcon;
        public string TrackingLocationBrandIcon
        {
            get => _trackingLocationBrandIcon;
            set => SetProperty(ref _trackingLocationBrandIcon, value);
        }

        string _transportBrandCode = string.Empty;
        public string TransportBrandCode
        {
            get => _transportBrandCode;
            set => SetProperty(ref _transportBrandCode, value);
        }

        public string DeviceCode => AppContext.DeviceCode;

        /// <summary>
        /// Empty whenever there is no active user, for example after the RefreshMenu handler clears
        /// the user on devices without a login.
        /// </summary>
        public string UserName =>
            AppContext.CurrentActiveUser != null ? AppContext.CurrentActiveUser.FullName : string.Empty;

        /// <summary>
        /// Docking state as last applied by ManageOnDockSync; the private setter raises no change
        /// notification.
        /// </summary>
        public bool IsOnCraddle { get; private set; }

        private IGeolocator GeolocatorService { get; set; }

        public IScannerManager ScannerManager { get; }

        public Synchronizer SyncManager { get; }

        /// <summary>
        /// True while the refresh loop is wanted; the loop's callback returns this value, so
        /// setting it false ends the loop at the next tick.
        /// </summary>
        bool startTimer;
        /// <summary>
        /// True while a Device timer loop exists; it lets ScheduleRefresh reuse a loop that has not
        /// yet noticed a stop.
        /// </summary>
        bool isTimerInitialized;
        /// <summary>
        /// Throttle counter for the footer battery indicator inside ScheduleTasks.
        /// </summary>
        int cntBeforeRefreshBatteryLevel = 0;
        /// <summary>
        /// Reset to 0 on each start; partial database cleanup only runs once this has reached 1, so
        /// never on the first run after a start.
        /// </summary>
        long cntSchedulerExecution = 0;
        /// <summary>
        /// Re-entrancy guard for ScheduleTasks, cleared in its finally block and when the loop is
        /// destroyed.
        /// </summary>
        bool isScheduleRunning;

        /// <summary>
        /// Set by the ActivateSyncAfterEvent message and cleared by SyncAfterEvent.
        /// </summary>
        bool syncAfterEvent = false;
        /// <summary>
        /// Re-read from the manager on each access, so after SwitchToImagerDecoder re-initializes
        /// the manager this returns the new scanner.
        /// </summary>
        private IScanner Scanner => ScannerManager.CurrentScanner;

        /// <summary>
        /// Registers every menu item with its scan mode, the role passed to AddMenuItem, its texts,
        /// its action and an embedded image resource. Most actions go through DoScan, which waits
        /// for a location and may sync first. Documents and LabelPrint are parent items whose only
        /// action is to toggle their sub-items. Nothing here decides visibility; RefreshMenuItems
        /// does that later through Menu.RefreshVisibility. Any failure is logged with the method
        /// name and rethrown, which the constructor then logs again.
        /// </summary>
        DynamicMenuViewModel PrepareMainMenu()
        {
#pragma warning disable SA1117 // Parameters should be on same line or separate lines
            try
            {
                var mainMenuViewModel = DependencyService.Resolve<DynamicMenuViewModel>();

                mainMenuViewModel.AddMenuItem(ScanModes.CodeActivation, (MobileRoles.CodeActivation), Resources.MenuItem_CodeActivation,
                    Resources.MenuItem_CodeActivationDescription, () => { DoScan(ScanModes.CodeActivation); },
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.Commissioning.png");

                mainMenuViewModel.AddMenuItem(ScanModes.ScanIn, MobileRoles.ScanIn, Resources.MenuItem_ScanIn, Resources.MenuItem_ScanInDescription,
                    () => { DoScan(ScanModes.ScanIn); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.Arrival.png");

                mainMenuViewModel.AddMenuItem(ScanModes.ScanReturn, (MobileRoles.ScanReturn), Resources.MenuItem_ScanReturn, Resources.MenuItem_ScanReturnDescription,
                    () => { DoScan(ScanModes.ScanReturn); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.Return.png");

                mainMenuViewModel.AddMenuItem(ScanModes.ReturnByDeliveryNote, MobileRoles.ReturnByDeliveryNote, Resources.MenuItem_ReturnByDeliveryNote,
                    Resources.MenuItem_ReturnByDeliveryNoteDescription, () => { DoScan(ScanModes.ReturnByDeliveryNote); },
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.Return.png");

                // The two predetermined-sales items use their own handlers, which also toggle the
                // Dispatch parent item before opening the scan preparation screen.
                mainMenuViewModel.AddMenuItem(ScanModes.PreDeterminedSalesTransport, MobileRoles.PreDeterminedSalesTransport, Resources.MenuItem_PreDeterminedSalesViaTransport,
                    Resources.MenuItem_PreDeterminedSalesViaTransportDescription, DoPredeterminedSaleTransport,
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.Dispatch_Transport.png");

                mainMenuViewModel.AddMenuItem(ScanModes.PreDeterminedSalesPostalConsignment, MobileRoles.PreDeterminedSalesPost, Resources.MenuItem_PreDeterminedSalesViaPostalConsignment,
                    Resources.MenuItem_PreDeterminedSalesViaPostalConsignmentDescription, DoPredeterminedSalePostalConsignment,
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.Dispatch_Postal.png");

                mainMenuViewModel.AddMenuItem(ScanModes.ScanToDirectSaleTrip, (MobileRoles.ScanToDirectSaleTrip), Resources.MenuItem_DirectSaleTrip,
                    Resources.MenuItem_DirectSaleTripDescription, () => { DoScan(ScanModes.ScanToDirectSaleTrip); },
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.DirectSaleTrip.png");

                mainMenuViewModel.AddMenuItem(ScanModes.ScanToVendingMachineTrip, (MobileRoles.ScanToVendingMachineTrip), Resources.MenuItem_VendingMachineTrip,
                    Resources.MenuItem_VendingMachineTripDescription, () => { DoScan(ScanModes.ScanToVendingMachineTrip); },
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.VendingMachine.png");

                mainMenuViewModel.AddMenuItem(ScanModes.ScanToDirectSale, (MobileRoles.ScanToDirectSale), Resources.MenuItem_DirectSale,
                    Resources.MenuItem_DirectSaleDescription, () => { DoScan(ScanModes.ScanToDirectSale); },
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.DirectSale.png");

                mainMenuViewModel.AddMenuItem(ScanModes.ScanMoveIntoTrackinglocation, (MobileRoles.ScanMoveIntoTrackinglocation), Resources.MenuItem_Transloading,
                    Resources.MenuItem_TransloadingDescription, () => { DoScan(ScanModes.ScanMoveIntoTrackinglocation); },
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.Transloading.png");

                mainMenuViewModel.AddMenuItem(ScanModes.ReturnByDeliveryNoteAtCustomer, (MobileRoles.ReturnByDeliveryNoteAtCustomer), Resources.MenuItem_TransloadingByDeliveryNote,
                    Resources.MenuItem_TransloadingByDeliveryNoteDescription, () => { DoScan(ScanModes.ReturnByDeliveryNoteAtCustomer); },
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.Transloading.png");

                mainMenuViewModel.AddMenuItem(ScanModes.Aggregate, (MobileRoles.Aggregation), Resources.MenuItem_Aggregate,
                    Resources.MenuItem_AggregateDescription, () => { DoScan(ScanModes.Aggregate); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.Aggregate.png");

                mainMenuViewModel.AddMenuItem((ScanModes.Disaggregate), MobileRoles.Disaggregation, Resources.MenuItem_Disaggregate,
                    Resources.MenuItem_DisaggregateDescription, () => { DoScan(ScanModes.Disaggregate); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.Disaggregate.png");

                mainMenuViewModel.AddMenuItem((ScanModes.PalletRework), (MobileRoles.PalletRework), Resources.MenuItem_PalletRework,
                    Resources.MenuItem_PalletReworkDescription, () => DoScan(ScanModes.PalletRework), "Evribex.Tracking.Logistic.Mobile.Images.Menu.PalletRework.png");

                mainMenuViewModel.AddMenuItem((ScanModes.PartialDisaggregation), MobileRoles.PartialDisaggregation,
                    Resources.MenuItem_PartialDisaggregation, Resources.MenuItem_PartialDisaggregationDescription,
                    () => { DoScan(ScanModes.PartialDisaggregation); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.Disaggregate.png");

                mainMenuViewModel.AddMenuItem(ScanModes.OpeningCase, (MobileRoles.OpenCase), Resources.MenuItem_ScanOpen,
                    Resources.MenuItem_ScanOpenDescription, () => { DoScan(ScanModes.OpeningCase); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.Open.png");

                mainMenuViewModel.AddMenuItem(ScanModes.Destruction, (MobileRoles.Destruction), Resources.MenuItem_ScanDamaged, Resources.MenuItem_ScanDamagedDescription,
                    () => { DoScan(ScanModes.Destruction); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.Destruction.png");

                mainMenuViewModel.AddMenuItem(ScanModes.Import, MobileRoles.Import, Resources.MenuItem_Import, Resources.MenuItem_ImportDescription, () => { DoScan(ScanModes.Import); },
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.Import.png");

                mainMenuViewModel.AddMenuItem(ScanModes.FinishedGoods, (MobileRoles.FinishedGoods), Resources.MenuItem_FinishedGoods,
                    Resources.MenuItem_FinishedGoodDescriptions, () => { DoScan(ScanModes.FinishedGoods); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.FinishedGoods.png");

                mainMenuViewModel.AddMenuItem(ScanModes.ReturnEditReDispatch, (MobileRoles.ReturnEditReDispatch), Resources.MenuItem_ReturnEditReDispatch,
                    Resources.MenuItem_ReturnEditReDispatchDescription, () => { DoScan(ScanModes.ReturnEditReDispatch); },
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.ReturnEditReDispatch.png");

                mainMenuViewModel.AddMenuItem(ScanModes.Inventory, MobileRoles.Inventory, Resources.MenuItem_Inventory, Resources.MenuItem_InventoryDescription,
                    () => { DoScan(ScanModes.Inventory); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.Inventory.png");

                mainMenuViewModel.AddMenuItem(ScanModes.ScanGeneric, MobileRoles.ScanGeneric, Resources.MenuItem_ScanGeneric, Resources.MenuItem_ScanGenericDescription,
                    () => { DoScan(ScanModes.ScanGeneric); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.Generic.png");

                // The parent item carries MobileRoles.None; each sub-item below carries its own
                // document role.
                var documentsMenu = new DynamicMenuItem(ScanModes.Documents, MobileRoles.None, Resources.MenuItem_CreateDocuments,
                    Resources.MenuItem_CreateDocumentsDescription, () => { DoToggleParentMenuItems(ScanModes.Documents); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.Documents.png");

                // Each sub-item receives its parent item as the first argument, which links it to
                // the parent whose action toggles it.
                documentsMenu.AddSubMenuItems(new DynamicSubMenuItem(documentsMenu, ScanModes.AddDeliveryNote, MobileRoles.Documents_AddDeliveryNote, Resources.MenuItem_AddDeliveryNote,
                    Resources.MenuItem_AddDeliveryNoteDescription, () => { DoScan(ScanModes.AddDeliveryNote); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.DeliveryNote.png"));

                documentsMenu.AddSubMenuItems(new DynamicSubMenuItem(documentsMenu, ScanModes.AddInvoice, MobileRoles.Documents_AddInvoice, Resources.MenuItem_AddInvoice,
                    Resources.MenuItem_AddInvoiceDescription, () => { DoScan(ScanModes.AddInvoice); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.Invoice.png"));

                documentsMenu.AddSubMenuItems(new DynamicSubMenuItem(documentsMenu, ScanModes.AddPaymentReceipt, MobileRoles.Documents_AddPaymentReceipt, Resources.MenuItem_AddPaymentReceipt,
                    Resources.MenuItem_AddPaymentReceiptDescription, () => { DoScan(ScanModes.AddPaymentReceipt); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.PaymentReceipt.png"));

                mainMenuViewModel.AddMenuItem(documentsMenu);

                // Event list, sync, settings, about and logout all use MobileRoles.None. Their
                // handlers go straight to navigation behind the double-operation guard instead of
                // through DoScan.
                mainMenuViewModel.AddMenuItem(ScanModes.EventList, (MobileRoles.None), Resources.MenuItem_EventList, Resources.MenuItem_EventListDescription,
                    DoEventList, "Evribex.Tracking.Logistic.Mobile.Images.Menu.Events.png");

                var labelPrintMenuItem = new DynamicMenuItem(ScanModes.LabelPrint, (MobileRoles.None), Resources.MenuItem_LabelPrint,
                    Resources.MenuItem_LabelPrintDescription, () => { DoToggleParentMenuItems(ScanModes.LabelPrint); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.LabelPrint.png");

                // SSCC label printing opens the label print page directly, with no location wait,
                // sync or guard. The other label modes go through DoScan.
                labelPrintMenuItem.AddSubMenuItems(new DynamicSubMenuItem(labelPrintMenuItem, ScanModes.LabelPrintSscc, MobileRoles.Printing_LabelPrintSSCC,
                    Resources.MenuItem_LabelPrintSSCC, Resources.MenuItem_LabelPrintSSCCDescription, () =>
                {
                    DoLabelPrint();
                },
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.LabelPrint.png"));

                labelPrintMenuItem.AddSubMenuItems(new DynamicSubMenuItem(labelPrintMenuItem, ScanModes.LabelPrintCarton, MobileRoles.Printing_LabelPrintCarton,
                    Resources.MenuItem_LabelPrintCarton, Resources.MenuItem_LabelPrintCartonDescription, () => { DoScan(ScanModes.LabelPrintCarton); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.LabelPrint.png"));

                labelPrintMenuItem.AddSubMenuItems(new DynamicSubMenuItem(labelPrintMenuItem, ScanModes.LabelPrintLowerLevelPackage, MobileRoles.Printing_LabelPrintMasterCase,
                    Resources.MenuItem_LabelPrintMasterCase, Resources.MenuItem_LabelPrintMasterCaseDescription,
                    () => { DoScan(ScanModes.LabelPrintLowerLevelPackage); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.LabelPrint.png"));

                labelPrintMenuItem.AddSubMenuItems(new DynamicSubMenuItem(labelPrintMenuItem,
                    ScanModes.LabelReprintHigherHierarchyPackage, MobileRoles.Printing_LabelReprintMasterCase, Resources.MenuItem_LabelReprintMasterCase,
                    Resources.MenuItem_LabelReprintMasterCaseDescription, () => { DoScan(ScanModes.LabelReprintHigherHierarchyPackage); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.LabelPrint.png"));

                labelPrintMenuItem.AddSubMenuItems(new DynamicSubMenuItem(labelPrintMenuItem, ScanModes.LabelPrintPallet, MobileRoles.Printing_LabelPrintPallet,
                    Resources.MenuItem_LabelPrintPallet, Resources.MenuItem_LabelPrintPalletDescription, () => { DoScan(ScanModes.LabelPrintPallet); }, "Evribex.Tracking.Logistic.Mobile.Images.Menu.LabelPrint.png"));

                mainMenuViewModel.AddMenuItem(labelPrintMenuItem);

                mainMenuViewModel.AddMenuItem(ScanModes.Synchronization, (MobileRoles.None), Resources.MenuItem_Synchronization, Resources.MenuItem_SynchronizationDescription,
                    DoSynchronize, "Evribex.Tracking.Logistic.Mobile.Images.Menu.Synchronize.png");

                mainMenuViewModel.AddMenuItem(ScanModes.Settings, (MobileRoles.None), Resources.MenuItem_Settings, Resources.MenuItem_SettingsDescription, DoSettings,
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.Settings.png");

                mainMenuViewModel.AddMenuItem(ScanModes.About, (MobileRoles.None), Resources.MenuItem_About, Resources.MenuItem_AboutDescription, DoAbout,
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.About.png");

                mainMenuViewModel.AddMenuItem(ScanModes.Logout, (MobileRoles.None), Resources.MenuItem_Logout, Resources.MenuItem_LogoutDescription, DoPinLogout,
                    "Evribex.Tracking.Logistic.Mobile.Images.Menu.Logout.png");

                return mainMenuViewModel;
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"{nameof(MenuViewModel)}:{nameof(PrepareMainMenu)}");
                throw;
            }
#pragma warning restore SA1117 // Parameters should be on same line or separate lines
        }

        /// <summary>
        /// Any external power source, whether AC, wireless or USB, counts as docked. For example,
        /// unplugging to battery gives false. isOnDocking is updated on every event, so cleanup
        /// reacts to docking even when the sync mode does not include OnCraddle.
        /// </summary>
        async void Battery_BatteryInfoChanged(object sender, BatteryInfoChangedEventArgs e)
        {
            var newCraddleState = (e.PowerSource is BatteryPowerSource.AC or BatteryPowerSource.Wireless or BatteryPowerSource.Usb);
            isOnDocking = newCraddleState;

            if (SyncManager.IsOnSpecificSynchronizationMode(SynchronizationModes.OnCraddle))
            {
                _ = e.ChargeLevel;
                _ = e.State;
                _ = e.PowerSource;
                // From this source, ManageOnDockSync only runs in OnCraddle sync mode, so in other
                // modes IsOnCraddle stays at its last value.
                await ManageOnDockSync(newCraddleState);
            }

            // The cleanup decision runs after the docking sync attempt has finished.
            DatabaseCleanUpTask();
        }

        /// <summary>
        /// Handles docking reports from the cradle-event scanner. Only a payload of "on", after
        /// trimming and lower-casing, counts as docked: " ON " gives true, while "off" or any other
        /// text gives false. A null event or empty payload is ignored and changes no state.
        /// </summary>
        async void OnCraddleChangeEventHandler(object sender, CraddleEventArgs args)
        {
            Logger.LogDebug("MenuViewModel:OnCraddleChangeEventHandler", "OnCraddleChangeEventHandler:enter");
            if (args is null || String.IsNullOrEmpty(args.Payload))
            {
                Logger.LogDebug("MenuViewModel:OnCraddleChangeEventHandler", "OnCraddleChangeEventHandler -> invalid or empty args");
                return;
            }

            Logger.LogDebug("MenuViewModel: OnCraddleChangeEventHandler (1) event received on the menu with {Payload}...", args.Payload);

            var newCraddleState = args.Payload.Trim().ToLower() == "on";
            isOnDocking = newCraddleState;

            // Called here without checking the sync mode; ManageOnDockSync performs that check
            // itself.
            await ManageOnDockSync(newCraddleState);

            DatabaseCleanUpTask();
        }

        /// <summary>
        /// Syncs only on an undocked-to-docked transition while the exact MenuViewModel type is the
        /// current view model and the sync mode includes OnCraddle. For example, with IsOnCraddle
        /// false and a docked report on the menu, PerformAutomaticSync runs and IsOnCraddle becomes
        /// true. A second docked report then finds IsOnCraddle true and does nothing.
        /// </summary>
        async Task ManageOnDockSync(bool newCraddleState)
        {
            var currPage = NavigationService.CurrentViewModel;

            if (currPage == null || currPage.GetType() != typeof(MenuViewModel) || !SyncManager.IsOnSpecificSynchronizationMode(SynchronizationModes.OnCraddle))
            {
                // The new state is recorded even when the sync is skipped. A device docked while
                // on another page therefore does not sync when it returns to the menu; it must
                // first be undocked and docked again.
                IsOnCraddle = newCraddleState;
                Logger.LogDebug("MenuViewModel:OnCraddleChangeEventHandler (2) cancelled IsOnCraddle={IsOnCraddle}, {currPage}, {onDock)}", IsOnCraddle, currPage, SyncManager.IsOnSpecificSynchronizationMode(SynchronizationModes.OnCraddle));
                return;
            }
            if (newCraddleState)
            {
                if (!IsOnCraddle)
                {
                    Logger.LogDebug("MenuViewModel: OnCraddleChangeEventHandler (3) PerformAutomaticSync");
                    await SyncManager.PerformAutomaticSync();
                }
            }
            // Assigned only after the awaited sync has completed.
            IsOnCraddle = newCraddleState;
        }

        /// <summary>
        /// Docked while on the menu starts a full cleanup; undocked cancels a running cleanup.
        /// cleanUpExectued then follows isOnDocking, so repeated docked reports do not restart the
        /// cleanup until the device has been undocked.
        /// </summary>
        void DatabaseCleanUpTask()
        {
            // A global switch that turns off all dock-driven cleanup, including the cancellation
            // on undock.
            if (ApplicationContext.DisableCleanupOnDock)
            {
                return;
            }

            if (!(NavigationService.CurrentViewModel is MenuViewModel))
            {
                // Leaving the menu resets the executed flag, so the next docked report on the menu
                // can run a cleanup again.
                cleanUpExectued = false;
                return;
            }

            if (isOnDocking)
            {
                DatabaseCleanUp();
            }
            else
            {
                dbCleanUp.Cancelled = true;
            }

            cleanUpExectued = isOnDocking;
        }

        /// <summary>
        /// True after a docked cleanup attempt on the menu. DatabaseCleanUp checks it, so it also
        /// blocks the timer's partial cleanup until the device is undocked or leaves the menu.
        /// </summary>
        bool cleanUpExectued;
        /// <summary>
        /// Raw latest docking state from either event source; unlike IsOnCraddle it is updated even
        /// when no sync logic runs.
        /// </summary>
        bool isOnDocking;

        /// <summary>
        /// The last cleanup time lives in an application-data record as a round-trip "o" string. A
        /// full cleanup, which is the default and what docking uses, runs regardless of age. A
        /// partial cleanup, which the timer uses, needs at least 12 hours since that time. In every
        /// case it is skipped while a cleanup is running, after a docked cleanup, or while a sync
        /// is on.
        /// </summary>
        public void DatabaseCleanUp(bool fullCleanUp = true)
        {
            const string lastCleanupCacheKey = "LastDbCleanUp";

            var cleanupDateTime = AppContext.Realm.Find<RApplicationData>(lastCleanupCacheKey)?.Value;

            // A missing or unparseable record is seeded to 13 hours ago, so a partial cleanup is
            // due immediately. Now minus 12 hours is one hour later than the seed, so the age test
            // below does not skip it.
            if (!DateTime.TryParseExact(cleanupDateTime, "o", CultureInfo.InvariantCulture, DateTimeStyles.None, out var lastCleanDate))
            {
                lastCleanDate = DateTime.Now.AddHours(-13);
                // The record is written with update enabled, so an unparseable record under the
                // same key is replaced.
                AppContext.Realm.Write(() =>
                    AppContext.Realm.Add(new RApplicationData
                    {
                        Key = lastCleanupCacheKey,
                        Value = lastCleanDate.ToString("o", CultureInfo.InvariantCulture),
                        KeepOnUnregister = false
                    }, true));
            }

            if (dbCleanUp.IsRunning || cleanUpExectued || AppContext.SyncOnGoing || (!fullCleanUp && DateTime.Now.AddHours(-12d) < lastCleanDate))
            {
                Logger.LogDebug("DatabaseCleanup is skipped! IsRunning:{IsRunning}. cleanUpExectued: {cleanUpExectued}. SyncOnGoing: {SyncOnGoing}. Full CleanUp: {fullCleanUp}. LastCleanUpDate: {lastCleanDate}", dbCleanUp.IsRunning, cleanUpExectued, AppContext.SyncOnGoing, fullCleanUp, lastCleanDate);
                return;
            }

            if (fullCleanUp)
            {
                // The full cleanup gets a dialog whose cancel button raises the service's
                // Cancelled flag. The dialog is handed to the service, which runs on a worker
                // thread through Task.Run, and this method returns at once.
                IProgressDialog dlg = PopupDialogs.ShowProgressDialog(Resources.DbCleanup_Running, Resources.DbCleanup_Cancel,
                    false, () => { dbCleanUp.Cancelled = true; });
                Task.Run(() =>
                {
                    dbCleanUp.CleanUpData(dlg, fullCleanUp);
                });
            }
            else
            {
                // The partial cleanup shows a progress dialog with no cancel button; otherwise it
                // follows the same fire-and-forget path.
                IProgressDialog dlg = PopupDialogs.ShowProgressDialog(Resources.DbCleanup_Running,
                    false);
                Task.Run(() =>
                {
                    dbCleanUp.CleanUpData(dlg, fullCleanUp);
                });
            }
        }

        /// <summary>
        /// Restarts the refresh loop and releases the sync timer's hold.
        /// </summary>
        public void StartTimers()
        {
            ScheduleRefresh(true);
            SyncManager.FreeSyncTimerFromHold();
        }

        /// <summary>
        /// The sync timer is put on hold only when the current page is not the menu view, so the
        /// menu keeps its sync timer running.
        /// </summary>
        public void StopTimers()
        {
            ScheduleRefresh(false);

            if (!(NavigationService.CurrentPage is MenuView))
            {
                SyncManager.PutSyncTimerOnHold();
            }
        }

        /// <summary>
        /// Only a request to start while stopped does real work; every other call just stores the
        /// flag. Stopping is lazy: the loop sees startTimer false at its next tick, returns false
        /// to end the Device timer and clears isTimerInitialized. For example, start at 0 s (ticks
        /// at 20 and 40 s), stop at 30 s, start again at 35 s: the old loop still exists, so the
        /// tasks run once immediately and the tick at 40 s keeps going instead of a second loop
        /// being created.
        /// </summary>
        public void ScheduleRefresh(bool start)
        {
            if (start && !startTimer)
            {
                startTimer = true;
                // Resetting the execution count means the run made right after a start skips the
                // partial cleanup.
                cntSchedulerExecution = 0;

                if (isTimerInitialized && startTimer)
                {
                    if (start)
                    {
                        ScheduleTasks();
                    }

                    return;
                }

                // Marked before the first run, so a start request arriving during that run reuses
                // this loop instead of creating another.
                isTimerInitialized = true;

                ScheduleTasks();

                Device.StartTimer(TimeSpan.FromSeconds(SyncRefreshUpdateTimeInSeconds), () =>
                {
                    if (!startTimer)
                    {
                        Logger.LogInformation(
                            $"{nameof(MenuViewModel) + ":ScheduleRefresh"} Timer is destroyed...");
                        // Clearing the re-entrancy guard as well ensures a later start is not
                        // blocked by a run that never finished.
                        isTimerInitialized = false;
                        isScheduleRunning = false;
                        return false;
                    }

                    ScheduleTasks();

                    // Returning startTimer keeps the Device timer repeating only while the loop is
                    // still wanted.
                    isTimerInitialized = startTimer;
                    return startTimer;
                });
            }
            else
            {
                startTimer = start;
            }
        }

        /// <summary>
        /// Runs the periodic work; the guard makes an overlapping call return immediately.
        /// Exceptions are logged but not rethrown, so one failing tick does not end the loop, and
        /// the finally block always counts the run and clears the guard.
        /// </summary>
        void ScheduleTasks()
        {
            if (isScheduleRunning)
            {
                return;
            }

            isScheduleRunning = true;

            try
            {
                Logger.LogDebug($"{nameof(MenuViewModel) + ":ScheduleRefresh"} Timer is executed");

                AppFooter.UpdateLastSyncDate();

                // The battery indicator refreshes on the first run and then every fourth run. The
                // counter goes 0 (refresh, set to 1, incremented to 2), then 2, 3 and 4 without a
                // refresh, then 5 (refresh, back to 2). With 20-second ticks that is about every
                // 80 seconds.
                if (cntBeforeRefreshBatteryLevel >= 5 || cntBeforeRefreshBatteryLevel == 0)
                {
                    AppFooter.UpdateBatteryLevelIndicator();
                    cntBeforeRefreshBatteryLevel = 1;
                }

                cntBeforeRefreshBatteryLevel++;

                NavigationService.ExecuteRefreshTimerCallback();

                // Only a change of operation mode triggers the layout and menu refresh, so ticks
                // in an unchanged mode leave the menu alone.
                if (DetermineMenuOperationMode(AppFooter.LastSyncDateOffset,
                    AppContext.DeviceSettings.HoursToEnforceSynchronizationWithServer))
                {
                    InitializeLayout();
                    RefreshMenuItems(true);
                }

                // On each tick the cradle-event scanner is asked for its cradle state.
                if (Scanner?.GetScannerType() == ScannerType.DataMan)
                {
                    (Scanner as IDataManManager)?.GetIsOnCraddle();
                }

                Logger.LogDebug(nameof(MenuViewModel) + ":ScheduleRefresh count: {c}", cntSchedulerExecution);

                // Skipped on the first run after each start, because cntSchedulerExecution is 0
                // until the finally block increments it.
                if (cntSchedulerExecution >= 1)
                {
                    DatabaseCleanUp(false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"{nameof(MenuViewModel) + ":ScheduleTasks"}");
            }
            finally
            {
                cntSchedulerExecution++;
                isScheduleRunning = false;
            }
        }

        /// <summary>
        /// Public field with no change notification; the warning label is updated separately
        /// through UpdateAppModeMessage.
        /// </summary>
        public OperationModeEnum MenuOperationMode;

        // Determine what is the app operation mode according:
        // a) Server force an upgrade (ie. minimum client app version vs local client app version)  -> OperationModeEnum.OutdatedVersion
        // b) Server force an sync    (ie. sync after x hours) -> OperationModeEnum.MustSynchronize
        // c) Normal mode
        // If the applicaction change of operation mode then we need to refresh the menu commands. 
        public bool DetermineMenuOperationMode(DateTimeOffset? lastSyncDateOffset, int hoursToEnforceSynchronizationWithServer)
        {
            var isAppModeChanged = false;
            OperationModeEnum applicationModeBefore = MenuOperationMode;
            // Normal unless one of the checks below selects another mode; it is compared with the
            // previous mode to build the return value.
            OperationModeEnum newMenuOperationMode = OperationModeEnum.Normal;

            // Version must be 2 level number separate by a point (ie. 2.0)
            Version.TryParse(AppContext.Realm.Find<RApplicationData>("template.MinSupportedVersion")?.Value, out var minSupportedVersion);
            // A value that is missing or fails Version.TryParse leaves the version null, which
            // rules out OutdatedVersion. A single number such as "2" does not parse, since at
            // least major.minor is required.
            Version.TryParse(AppContext.Realm.Find<RApplicationData>("CurrentVersion")?.Value, out var currentAppVersion);

            // OutdatedVersion takes priority over the sync deadline. Version compares each part
            // numerically, so 2.10 ranks above 2.9. The deadline only applies with a known last
            // sync date and a positive hour setting. For example, with 24 hours and a last sync 30
            // hours ago, the mode is MustSynchronize; with 0 hours the deadline is off.
            if (minSupportedVersion != null && currentAppVersion != null && minSupportedVersion > currentAppVersion)
            {
                newMenuOperationMode = OperationModeEnum.OutdatedVersion;
            }
            else if (lastSyncDateOffset != null && hoursToEnforceSynchronizationWithServer > 0)
            {
                // If last sync date is more old than x hours we need to switch to operatio mode = MustSynchronize
                if ((DateTime.UtcNow - lastSyncDateOffset.Value.UtcDateTime).TotalHours > hoursToEnforceSynchronizationWithServer)
                {
                    newMenuOperationMode = OperationModeEnum.MustSynchronize;
                }
            }


            // Returns true only on a real change, so callers refresh the menu once per transition
            // and not on every tick.
            if (applicationModeBefore != newMenuOperationMode)
            {
                MenuOperationMode = newMenuOperationMode;
                isAppModeChanged = true;
            }

            return isAppModeChanged;
        }

        /// <summary>
        /// Both non-normal modes block work; RefreshMenuItems uses this to hide the dynamic menu
        /// items.
        /// </summary>
        public bool IsInMustSyncMode()
        {
            return MenuOperationMode == OperationModeEnum.MustSynchronize || MenuOperationMode == OperationModeEnum.OutdatedVersion;
        }

        /// <summary>
        /// The default branch covers MustSynchronize, which shows the synchronization-required
        /// warning.
        /// </summary>
        void UpdateAppModeMessage()
        {
            switch (MenuOperationMode)
            {
                case OperationModeEnum.Normal:
                    EnforceSyncModeLabel = string.Empty;
                    break;
                case OperationModeEnum.OutdatedVersion:
                    EnforceSyncModeLabel = Resources.HeaderWarningMessage_UpgradeNecessary;
                    break;
                default:
                    EnforceSyncModeLabel = Resources.HeaderWarningMessage_SynchronizationRequired;
                    break;
            }
        }

        /// <summary>
        /// UserName is computed, so raising its change is all that is needed to re-read it.
        /// </summary>
        public void UpdateUserInformation()
        {
            RaisePropertyChanged(nameof(UserName));
        }

        /// <summary>
        /// The device is in transport mode when its active transport id resolves to a business
        /// entity in Realm. It is in driving mode when there is no such entity and the tracking
        /// location is a vehicle. For example, with no transport and a vehicle location, the code
        /// is empty, the indicator is visible and the truck icon is used. With no transport and a
        /// non-vehicle location, the indicator is hidden and the warehouse icon is set.
        /// </summary>
        public void UpdateScannerInformation()
        {
            var scannerMode = AppContext.Realm.GetById<RBusinessEntity>(AppContext.CurrentDevice.ActiveTransportId) != null;
            var isDrivingMode = !scannerMode && AppContext.TrackingLocation?.TrackingLocationType == TrackingLocationType.Vehicle;

            TransportBrandCode = scannerMode
                ? AppContext.Realm.GetById<RBusinessEntity>(AppContext.CurrentDevice.ActiveTransportId)?.Code ?? string.Empty
                : string.Empty;
            ScannerBrandModeVisible = scannerMode || isDrivingMode;
            TrackingLocationBrandIcon = isDrivingMode ? "fas-truck-loading" : "fas-warehouse";
        }

        // Update menu items according to:
        //   a) Operation mode  (enable/disable the whole set of menu item)
        //   b) Current role of the device/user .
        public void RefreshMenuItems(bool setupDynamicMenuItems)
        {
            // Mode and warning label are recomputed on every call so the visibility below matches
            // the current deadline.
            DetermineMenuOperationMode(AppFooter.LastSyncDateOffset, AppContext.DeviceSettings.HoursToEnforceSynchronizationWithServer);

            UpdateAppModeMessage();

            // In either must-sync mode the menu gets false even when the caller asked for the
            // dynamic items, which hides them until a sync or upgrade.
            Menu.RefreshVisibility(setupDynamicMenuItems && !IsInMustSyncMode());
            Menu.ApplyGradientColor();

            // The decoder switch runs only when this device setting is on.
            if (AppContext.DeviceSettings.IsSyrarexFeatureActivated)
            {
                SwitchToImagerDecoder();
            }
        }

        /// <summary>
        /// Looks the parent item up by scan mode across the whole menu tree and toggles the
        /// visibility of its sub-items.
        /// </summary>
        void DoToggleParentMenuItems(ScanModes target)
        {
            var menuItemToOpen = DynamicMenuItem.FindDynamicMenuItem(Menu.MenuItems, target);
            Menu.ToggleVisibilitySubmenuItems(menuItemToOpen);
        }

        async void DoPredeterminedSaleTransport()
        {
            // Without the location step succeeding nothing happens. In the current code that step
            // always returns true.
            if (await PrepareLocationForScanningScreens())
            {
                DoToggleParentMenuItems(ScanModes.Dispatch);
                await PushPrepareScannerScreen(ScanModes.PreDeterminedSalesTransport);
            }
        }

        async void DoPredeterminedSalePostalConsignment()
        {
            if (await PrepareLocationForScanningScreens())
            {
                DoToggleParentMenuItems(ScanModes.Dispatch);
                await PushPrepareScannerScreen(ScanModes.PreDeterminedSalesPostalConsignment);
            }
        }

        /// <summary>
        /// Fire-and-forget from the menu action: waits for a location when the device requires one,
        /// then goes through the sync and guard logic in PushPrepareScannerScreen.
        /// </summary>
        async void DoScan(ScanModes mode)
        {
            if (await PrepareLocationForScanningScreens())
            {
                await PushPrepareScannerScreen(mode);
            }
        }

        /// <summary>
        /// Set to true only here in this class. While it is true, further event-list taps do
        /// nothing.
        /// </summary>
        public bool IsOpeningEventList;

        async void DoEventList()
        {
            // The same double-operation guard used by the other commands: a disabled menu or any
            // open modal drops the tap.
            if (!Menu.Enabled || NavigationService.IsModalOpen())
            {
                Logger.LogInformation($"{nameof(MenuViewModel) + ":DoEventList"}. Preventing double operation... ");
                return;
            }

            if (!IsOpeningEventList)
            {
                IsOpeningEventList = true;
                await NavigationService.Push<EventListViewModel>();
            }
        }

        public async void DoSynchronize()
        {
            if (!Menu.Enabled || NavigationService.IsModalOpen())
            {
                Logger.LogInformation($"{nameof(MenuViewModel) + ":DoSynchronize"}. Preventing double operation... ");
                return;
            }

            // Skipped means the engine did not run, so no result page is shown. Every other result
            // opens the result page as a modal.
            var result = await syncEngineFactory().GoSynchronize(SyncTypes.Manual);

            if (result == SyncResults.Skipped)
            {
                return;
            }

            await NavigationService.PushModal<SynchronizationResultViewModel>();
        }

        async void DoLabelPrint()
        {
            // Opens label printing preset to the SSCC mode through the initializer callback,
            // without the double-operation guard.
            await NavigationService.Push<LabelPrintViewModel>(TransitionType.SlideLeftIn, vm =>
            {
                vm.Initialize(ScanModes.LabelPrintSscc);
            });
        }

        async void DoSettings()
        {
            if (!Menu.Enabled || NavigationService.IsModalOpen())
            {
                Logger.LogInformation($"{nameof(MenuViewModel) + ":DoSettings"}. Preventing double operation... ");
                return;
            }

            await NavigationService.Push<SettingsViewModel>();
        }

        async void DoAbout()
        {
            if (!Menu.Enabled || NavigationService.IsModalOpen())
            {
                Logger.LogInformation($"{nameof(MenuViewModel) + ":DoAbout"}. Preventing double operation... ");
                return;
            }

            await NavigationService.Push<AboutViewModel>();
        }

        async void DoPinLogout()
        {
            if (!Menu.Enabled || NavigationService.IsModalOpen())
            {
                Logger.LogInformation($"{nameof(MenuViewModel) + ":DoPinLogout"}. Preventing double operation... ");
                return;
            }

            // The tracking session ends before the login modal opens, so the next user starts a
            // new session.
            SessionManager.Instance.EndTrackSession();
            await NavigationService.PushModal<LogInOutViewModel>();
        }

        /// <summary>
        /// True when the scanner has a camera or is one specific keyboard scanner type; it only
        /// affects ExecuteTestScanner's delay.
        /// </summary>
        protected bool ScanButtonVisible => Scanner.HasCameraCapability() || Scanner.GetScannerType() == ScannerType.XSlateKeyboardScanner;

        // for testing purpose only
        public void ExecuteTestScanner()
        {
            // A one-shot timer, since the callback returns false, fires a single scan action after
            // 2 seconds, or 3 when a scan button is visible. PreDeterminedSalesTransport uses its
            // own handler, ScanIn and Inventory reuse their mode, and anything else runs
            // Inventory. The run number is logged at error level.
            int interval = DOCS_FOR_SCANNER_TESTING;

            if (ScanButtonVisible)
            {
                interval = (DOCS_FOR_SCANNER_TESTING + 1);
            }

            Device.StartTimer(TimeSpan.FromSeconds(interval), () =>
            {
                documentsForScannerTestingCounter++;
                Logger.LogError(nameof(MenuViewModel) + $":ExecuteTestScanner TestScanner RDocument #{documentsForScannerTestingCounter}...");
                switch (CurrentScanModes)
                {
                    case ScanModes.PreDeterminedSalesTransport:
                        DoPredeterminedSaleTransport();
                        break;
                    case ScanModes.ScanIn:
                    case ScanModes.Inventory:
                        DoScan(CurrentScanModes);
                        break;
                    default:
                        DoScan(ScanModes.Inventory);
                        break;
                }

                return false;
            });
        }

        /// <summary>
        /// Applies only while the current scanner is the plain keyboard scanner and the setting
        /// names another type. After the old scanner stops and the manager is re-initialized,
        /// Scanner reads the manager again, so Connect goes to the new scanner.
        /// </summary>
        void SwitchToImagerDecoder()
        {
            var decoderType = Extensions.EnumExtensions.ToEnum<ScannerType>(Settings.Value("ScannerDecoder"));
            if (Scanner.GetScannerType() == ScannerType.KeyboardScanner && decoderType != ScannerType.KeyboardScanner)
            {
                Scanner.StopScanning();
                ScannerManager.InitializeScanner(decoderType);
                Scanner.Connect();
            }
        }

        /// <summary>
        /// Returns at once when no location is needed or the best known location is valid.
        /// Otherwise it waits up to ten times for one second each, setting the dialog to 10 % per
        /// attempt, so the third attempt shows 30 %. On failure an error is shown for 3000. In
        /// every case the method returns true, so the scan screen still opens.
        /// </summary>
        async Task<bool> PrepareLocationForScanningScreens()
        {
            if (!AppContext.DeviceSettings.LocationRequired)
            {
                return true;
            }

            if (GeolocatorService.BestLocation != null && GeolocatorService.BestLocation.IsLocationValid())
            {
                return true;
            }

            // This title is only shown briefly; the main-thread update below replaces it with the
            // acquiring-location text.
            var title = SynchronizationContext.GenerateTitleMessage(Resources.Synchronization_InitializingSynchronization, "");

            IProgressDialog dlg = PopupDialogs.ShowProgressDialog(title, true);

            Device.BeginInvokeOnMainThread(() =>
            {
                dlg.Title = Resources.GeoLocation_AcquiringNewLocation;
                dlg.PercentComplete = 0;
            });

            NavigationService.ExecuteRefreshTimerCallback();

            var success = false;

            // Counts attempts from 0 up to the limit of 10 in the loop condition.
            var retry = (byte)0;

            while (!success && retry < 10)
            {
                retry++;

                Device.BeginInvokeOnMainThread(() => { dlg.PercentComplete = (10 * retry); });

                dlg.PercentComplete = (10 * retry);

                // Stops early as soon as a wait succeeds; otherwise the loop ends after the tenth
                // attempt.
                success = await GeolocatorService.WaitForGeoLocation(1000);
            }

            // The dialog is completed, hidden and disposed on the main thread after the loop,
            // whatever the outcome.
            Device.BeginInvokeOnMainThread(() =>
            {
                dlg.PercentComplete = 100;

                dlg.Hide();

                dlg.Dispose();
            });

            if (!success)
            {
                UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.AppFooter_CouldNotGetLocationText,
                    buttonTitle: Resources.Button_Close, stayVisible: 3000);
            }

            return true;
        }

        /// <summary>
        /// When the sync mode includes On1ST, a manual sync runs before each scan. Skipped aborts
        /// silently. Successful continues to the preparation screen. InError or Canceled store the
        /// requested mode in the last sync results before the result page opens. Any other result
        /// opens the result page without storing the mode. Without On1ST the preparation screen
        /// opens directly.
        /// </summary>
        async Task PushPrepareScannerScreen(ScanModes selectedScanMode)
        {
            if (!Menu.Enabled || NavigationService.IsModalOpen())
            {
                Logger.LogInformation($"{nameof(MenuViewModel) + ":PushPrepareScannerScreen"}. Preventing double operation... ");
                return;
            }

            var synchronizationSucessfilled = true;
            var syncErrorOccuredOnSingleEntity = false;

            if (SyncManager.IsOnSpecificSynchronizationMode(SynchronizationModes.On1ST))
            {
                var synchronizationResult = await syncEngineFactory().GoSynchronize(SyncTypes.Manual);

                if (synchronizationResult == SyncResults.Skipped)
                {
                    return;
                }

                synchronizationSucessfilled = synchronizationResult == SyncResults.Successful;
                syncErrorOccuredOnSingleEntity = synchronizationResult is SyncResults.InError or SyncResults.Canceled;
            }

            if (synchronizationSucessfilled)
            {
                await NavigationToPreparationScreen(selectedScanMode);
            }
            else
            {
                if (syncErrorOccuredOnSingleEntity)
                {
                    // Creates the results object if none exists, so the requested scan mode can be
                    // stored for the result page.
                    if (AppContext.LastSynchronizationResults == null)
                    {
                        AppContext.LastSynchronizationResults = new SynchronizationResult();
                    }

                    AppContext.LastSynchronizationResults.CurrentOperationMode = selectedScanMode;
                }

                await NavigationService.Push<SynchronizationResultViewModel>();
            }
        }

        /// <summary>
        /// Clears the previous scan operation and marks the context as a scan before resolving the
        /// dynamic-properties view model for the chosen mode. InitializeOperation checks that the
        /// needed master data is present. On Ok the operation transaction begins, the menu disables
        /// itself by sending EnableMenu false to its own subscription, and the page is pushed. Any
        /// other status shows the matching missing-data warning and opens nothing.
        /// </summary>
        public async Task NavigationToPreparationScreen(ScanModes selectedScanMode)
        {
            AppContext.ResetScanOperation();
            AppContext.SetOperationType(OperationType.Scan);

            var viewModel = DependencyService.Resolve<DynamicPropertiesViewModel>().InScanMode(selectedScanMode);

            var storageAvailable = viewModel.InitializeOperation();

            if (storageAvailable == DynamicPropertiesOperation.OperationStatus.Ok)
            {
                viewModel.BeginOperationTransaction();

                MessagingCenter.Send(Menu, "EnableMenu", false);

                await NavigationService.Push(viewModel);
            }
            else
            {
                UIService.MessageBox(
                    Resources.MessageBox_WarningTitle,
                    DynamicPropertyOperationManager.GetMasterDataMissingMessage(storageAvailable, DynamicPropertyOperationManager.IntermediateElementLoadingError),
                    buttonTitle: Resources.Button_Close);
            }
        }

        /// <summary>
        /// Refreshes the footer's last sync date first, because DetermineMenuOperationMode reads
        /// it. Whether the mode changed is ignored here, and errors are logged and rethrown.
        /// </summary>
        public void InitializeLayout()
        {
            try
            {
                AppFooter.UpdateLastSyncDate();
                DetermineMenuOperationMode(AppFooter.LastSyncDateOffset,
                    AppContext.DeviceSettings.HoursToEnforceSynchronizationWithServer);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, $"{nameof(MenuViewModel) + ":InitializeLayout"}");
                throw;
            }
        }

        /// <summary>
        /// The request flag is cleared before the mode check, so a request made while
        /// PushAfterEvent mode is off is dropped rather than kept. After the sync, only InError and
        /// Canceled open the result page.
        /// </summary>
        public async Task SyncAfterEvent()
        {
            if (!syncAfterEvent)
            {
                return;
            }

            syncAfterEvent = false;
            if (SyncManager.IsOnSpecificSynchronizationMode(SynchronizationModes.PushAfterEvent))
            {
                Logger.LogInformation(nameof(MenuViewModel) + ":SyncAfterEvent.");

                var result = await syncEngineFactory().GoSynchronize(SyncTypes.Manual);

                if (result is SyncResults.InError or SyncResults.Canceled)
                {
                    Logger.LogInformation(nameof(MenuViewModel) + ":SyncAfterEvent Error during synchronization after event.");

                    await NavigationService.Push<SynchronizationResultViewModel>();
                }
            }
        }

        public void Dispose()
        {
            // The loop is only asked to stop; its Device timer ends at its next tick.
            startTimer = false;

            // The same six subscriptions made in the constructor, removed with the same sender
            // types.
            MessagingCenter.Unsubscribe<SynchronizationEngine>(this, "RefreshMenu");
            MessagingCenter.Unsubscribe<SynchronizationEngine>(this, "SynchronizationOnGoing");
            MessagingCenter.Unsubscribe<SynchronizationResultViewModel>(this, "iOsMenuStartTimer");
            MessagingCenter.Unsubscribe<LogInOutViewModel>(this, "RefreshUserName");
            MessagingCenter.Unsubscribe<DynamicMenuViewModel, bool>(this, "EnableMenu");
            MessagingCenter.Unsubscribe<BaseOperationViewModel>(this, "ActivateSyncAfterEvent");

            SyncManager.StopSpecificTimeSynchronizer(this);

            // Re-tests the current scanner type to pick the handler to unwire; the result matches
            // the constructor only if the manager still holds the same scanner type.
            if (Scanner?.GetScannerType() == ScannerType.DataMan)
            {
                Logger.LogInformation($"{nameof(MenuViewModel) + ":Dispose"} OnCraddleChangeEventHandler un-wired on the Menu...");
                ((IDataManManager)Scanner).OnCraddleChange -= OnCraddleChangeEventHandler;
            }
            else
            {
                Logger.LogInformation($"{nameof(MenuViewModel) + ":Dispose"} Battery_BatteryInfoChanged un-wired on the Menu...");
                Battery.BatteryInfoChanged -= Battery_BatteryInfoChanged;
            }
        }

        /// <summary>
        /// migrationVersion is read once, while each later test re-reads the stored value. A step
        /// therefore runs only when the stored value was below its number at the start of the call
        /// and the previous step has just recorded its own number. For example, with 22 stored,
        /// steps 15 to 22 are skipped and 23 runs; if 23 records its number, 24, 26 and 27 follow
        /// in the same call. The static migrationRunning flag makes a concurrent call skip every
        /// step.
        /// </summary>
        public async Task PerformMigrationStep()
        {
            // A missing "RealmPostMigration" record parses as 0, so a fresh or reset database runs
            // every step in order. Each step writes its own number only on success, and a step
            // runs only when the one before it has written its number, so a failed step is tried
            // again on the next call.
            int StoredVersion() => int.TryParse(AppContext.Realm.Find<RApplicationData>("RealmPostMigration")?.Value ?? "0", out var stored) ? stored : 0;
            var migrationVersion = StoredVersion();

            //Migration to version 15, all documents are keep during migration
            if (!migrationRunning && migrationVersion < 15)
            {
                await PerformMigrationStep15();
            }

            //Migration to version 19, all documents are keep during migration
            if (!migrationRunning && migrationVersion < 19 && StoredVersion() >= 15)
            {
                await PerformMigrationStep19();
            }

            //Migration to version 22
            if (!migrationRunning && migrationVersion < 22 && StoredVersion() >= 19)
            {
                await PerformMigrationStep22();
            }

            //Migration to version 23
            if (!migrationRunning && migrationVersion < 23 && StoredVersion() >= 22)
            {
                await PerformMigrationStep23();
            }

            //Migration to version 24
            if (!migrationRunning && migrationVersion < 24 && StoredVersion() >= 23)
            {
                await PerformMigrationStep24();
            }

            //Migration to version 26
            if (!migrationRunning && migrationVersion < 26 && StoredVersion() >= 24)
            {
                await PerformMigrationStep26();
            }

            //Migration to version 27
            if (!migrationRunning && migrationVersion < 27 && StoredVersion() >= 26)
            {
                await PerformMigrationStep27();
            }

        }

        /// <summary>
        /// Static, so it is shared by every instance. Each step sets it at the start and clears it
        /// in its finally block.
        /// </summary>
        public static bool migrationRunning = false;

        /// <summary>
        /// Rebuilds the store only when no item type descriptors exist, warning the user first. If
        /// RefreshDataBase returns false, the step leaves without recording 15. Exceptions are
        /// shown as an alert instead of being rethrown. The finally block always recomputes the
        /// layout and menu, because the rebuild can change the sync date and data.
        /// </summary>
        private async Task PerformMigrationStep15()
        {
            migrationRunning = true;

            try
            {
                Stopwatch watch = new Stopwatch();
                watch.Start();

                if (AppContext.Realm.All<RItemTypeDescriptor>().Count() == 0)
                {
                    var currentPage = NavigationService.CurrentPage;
                    if (currentPage != null)
                    {
                        await currentPage.DisplayAlert(Resources.MessageBox_InformationTitle, Resources.Migration_NeedMigrationInfo, Resources.EventDetail_RecallEventSentClose);
                    }

                    // A false result means a sync was skipped, cancelled or left validation
                    // errors; 15 is not written, so the step runs again on the next call.
                    if (!await RefreshDataBase(15, true))
                    {
                        return;
                    }

                    Logger.LogInformation("MenuViewModel:PerformMigrationStep15 RestoreTransactionalDocuments done.");
                }

                await AppContext.Realm.WriteAsync(() =>
                {
                    AppContext.Realm.Add(new RApplicationData {Key = "RealmPostMigration", Value = "15", KeepOnUnregister = true}, true);
                });

                watch.Stop();
                Logger.LogInformation($"MenuViewModel:PerformMigrationStep15 Migration to schema 15 done in {watch.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                Logger.LogCritical(ex, "MenuViewModel:PerformMigrationStep15 Migration to schema 15 failed!");

                var currentPage = NavigationService.CurrentPage;
                if (currentPage != null)
                {
                    await currentPage.DisplayAlert(Resources.MessageBox_ErrorTitle, Resources.Migration_MigrationFailed, Resources.EventDetail_RecallEventSentClose);
                }
            }
            finally
            {
                migrationRunning = false;
                InitializeLayout();
                RefreshMenuItems(true);
            }
        }

        /// <summary>
        /// First fixes the numbers of unsynchronized documents, then rebuilds the store when there
        /// are no item type descriptors, or when items exist but none has an original item code. It
        /// records 19 only after both parts succeed. Errors and the finally block follow step 15.
        /// </summary>
        private async Task PerformMigrationStep19()
        {
            migrationRunning = true;
            try
            {
                migrationRunning = true;
                Stopwatch watch = new Stopwatch();
                watch.Start();

                Logger.LogInformation("MenuViewModel:PerformMigrationStep19 starts");

                await AppContext.Realm.WriteAsync(() =>
                {
                    foreach (var docToUpdate in AppContext.Realm.All<RDocument>().Where(d => !d.IsSynchronized))
                    {
                        // Check if document number is compliant with API
                        var matchCompliant = Regex.Match(docToUpdate.DocumentNumber ?? string.Empty, @"^[/A-Za-z0-9_ ()-]*$" );
                        if (!matchCompliant.Success)
                        {
                            docToUpdate.DocumentNumber = Regex.Replace(docToUpdate.DocumentNumber, @"[^/A-Za-z0-9_ ()-]+", "-");
                            AppContext.Realm.Add(docToUpdate, true);
                        }
                    }
                });

                Logger.LogInformation("MenuViewModel:PerformMigrationStep19 patch document number done.");

                if (AppContext.Realm.All<RItemTypeDescriptor>().Count() == 0 || 
                    (AppContext.Realm.All<RItem>().Count() > 0 && AppContext.Realm.All<RItem>().FirstOrDefault(i => i.OriginalItemCode != null) == null))
                {
                    var currentPage = NavigationService.CurrentPage;
                    if (currentPage != null)
                    {
                        await currentPage.DisplayAlert(Resources.MessageBox_InformationTitle, Resources.Migration_NeedMigrationInfo, Resources.EventDetail_RecallEventSentClose);
                    }

                    if (!await RefreshDataBase(19, true))
                    {
                        return;
                    }

                    Logger.LogInformation("MenuViewModel:PerformMigrationStep19 RestoreTransactionalDocuments done.");
                }

                await AppContext.Realm.WriteAsync(() =>
                {
                    AppContext.Realm.Add(new RApplicationData {Key = "RealmPostMigration", Value = "19", KeepOnUnregister = true}, true);
                });

                watch.Stop();
                Logger.LogInformation($"MenuViewModel:PerformMigrationStep19 Migration to schema 19 done in {watch.ElapsedMilliseconds} ms");
            }
            catch (Exception ex)
            {
                Logger.LogCritical(ex, "MenuViewModel:PerformMigrationStep19 Migration to schema 19 failed!");

                var currentPage = NavigationService.CurrentPage;
                if (currentPage != null)
                {
                    await currentPage.DisplayAlert(Resources.MessageBox_ErrorTitle, Resources.Migration_MigrationFailed, Resources.EventDetail_RecallEventSentClose);
                }
            }
            finally
            {
                migrationRunning = false;
                InitializeLayout();
                RefreshMenuItems(true);
            }
        }

        /// <summary>
        /// Deletes the session log files that match the pattern and converts expected dates, then
        /// records 22. Failures are only logged: the step records nothing and, unlike steps 15 and
        /// 19, does not refresh the menu.
        /// </summary>
        private async Task PerformMigrationStep22()
        {
            migrationRunning = true;
            try
            {
                var storageService = DependencyService.Resolve<IStorageService>();
                if (Directory.Exists(storageService.GetLogsFolderPath()))
                {
                    FileHelper.DeleteFiles(storageService.GetLogsFolderPath(), "Session ????-??-?? ??-??-??.txt", 0);
                }

                await PatchExpectedDate();

                await AppContext.Realm.WriteAsync(() =>
                {
                    AppContext.Realm.Add(new RApplicationData { Key = "RealmPostMigration", Value = "22", KeepOnUnregister = true }, true);
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MenuViewModel:PerformMigrationStep22 fails");
            }
            finally
            {
                migrationRunning = false;
            }
        }

        /// <summary>
        /// For unsynchronized delivery notes, converts an ExpectedDeliveryDate property, matched by
        /// name ignoring case, from day.month.year hour:minute:second to the round-trip "o" format.
        /// Empty values are skipped. A value in any other format makes ParseExact throw, and the
        /// catch in PerformMigrationStep22 then stops that step before 22 is recorded.
        /// </summary>
        private async Task PatchExpectedDate()
        {
            await AppContext.Realm.WriteAsync(() =>
            {
                string format = "dd.MM.yyyy HH:mm:ss";

                foreach (var docToUpdate in AppContext.Realm.All<RDocument>().Where(d => !d.IsSynchronized && d.DocumentType == "DeliveryNote"))
                {
                    var expectedDateProperty = docToUpdate.Properties?.FirstOrDefault(p => String.Equals(p.Name, "ExpectedDeliveryDate", StringComparison.CurrentCultureIgnoreCase));

                    if (!String.IsNullOrEmpty(expectedDateProperty?.Value))
                    {
                        var expectedDateTime = DateTimeOffset.ParseExact(expectedDateProperty.Value, format, CultureInfo.InvariantCulture);
                        expectedDateProperty.Value = expectedDateTime.ToString("o", CultureInfo.InvariantCulture);
                    }
                }
            });
        }

        /// <summary>
        /// Only documents of events still in the Created state are touched. A number longer than 50
        /// characters is shortened by cutting the excess from the end of the current tracking
        /// location code wherever that code appears in it. For example, with a 55-character number
        /// and an 8-character code, the code loses 5 characters; if the code appears once, the
        /// number ends at 50.
        /// </summary>
        private async Task PerformMigrationStep23()
        {
            migrationRunning = true;
            try
            {
                // The events are listed before the write, and each event's document is taken when
                // the loop inside the write reads it.
                var notSyncEvents = AppContext.Realm.All<REvent>().Where(e => e.SyncState == (int)SyncState.Created && e.Document != null).ToList().Select(e => e.Document);

                await AppContext.Realm.WriteAsync(() =>
                {
                    foreach (var doc in notSyncEvents)
                    {
                        if (doc.DocumentNumber?.Length > 50)
                        {
                            int sizeOfExcedent = doc.DocumentNumber.Length - 50;
                            var tlCode = AppContext.TrackingLocation.Code;

                            tlCode = AppContext.TrackingLocation.Code.Substring(0, tlCode.Length - sizeOfExcedent);

                            doc.DocumentNumber = doc.DocumentNumber.Replace(AppContext.TrackingLocation.Code, tlCode);
                        }
                    }
                });

                await AppContext.Realm.WriteAsync(() =>
                {
                    AppContext.Realm.Add(new RApplicationData { Key = "RealmPostMigration", Value = "23", KeepOnUnregister = true }, true);
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MenuViewModel:PerformMigrationStep23 fails");
            }
            finally
            {
                migrationRunning = false;
            }
        }

        /// <summary>
        /// Keeps only the first property named RER, matched ignoring case, on each unsynchronized
        /// document. For example, three RER properties leave the first and remove the second and
        /// third from the document's property list.
        /// </summary>
        private async Task PerformMigrationStep24()
        {
            migrationRunning = true;
            try
            {
                var notSyncDocs = AppContext.Realm.All<RDocument>().Where(d => !d.IsSynchronized).ToList();
                
                await AppContext.Realm.WriteAsync(() =>
                {
                    foreach (var doc in notSyncDocs)
                    {
                        var rerPropList = doc.Properties.Where(p => p.Name.Equals("RER", StringComparison.OrdinalIgnoreCase)).ToList();
                        if (rerPropList.Count() > 1)
                        {
                            for (int i = 1; i < rerPropList.Count(); i++)
                            {
                                doc.Properties.Remove(rerPropList[i]);
                            }
                        }
                    }
                });

                await AppContext.Realm.WriteAsync(() =>
                {
                    AppContext.Realm.Add(new RApplicationData { Key = "RealmPostMigration", Value = "24", KeepOnUnregister = true }, true);
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MenuViewModel:PerformMigrationStep24 fails");
            }
            finally
            {
                migrationRunning = false;
            }
        }

        /// <summary>
        /// Applies the shared truncation helper to every non-null number on documents of events
        /// still in the Created state, then records 26.
        /// </summary>
        private async Task PerformMigrationStep26()
        {
            migrationRunning = true;
            try
            {
                var notSyncEvents = AppContext.Realm.All<REvent>().Where(e => e.SyncState == (int)SyncState.Created && e.Document != null).ToList().Select(e => e.Document);

                await AppContext.Realm.WriteAsync(() =>
                {
                    foreach (var doc in notSyncEvents)
                    {
                        if (doc.DocumentNumber != null)
                        {
                            doc.DocumentNumber = DocumentKeyHelper.TruncateDocumentNumber(doc.DocumentNumber, -1);
                        }
                    }
                });

                await AppContext.Realm.WriteAsync(() =>
                {
                    AppContext.Realm.Add(new RApplicationData { Key = "RealmPostMigration", Value = "26", KeepOnUnregister = true }, true);
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MenuViewModel:PerformMigrationStep26 fails");
            }
            finally
            {
                migrationRunning = false;
            }
        }

        /// <summary>
        /// Two parent items are looked up by fixed keys. Each lookup is handled the same way: if
        /// the item exists and is still valid inside the write, its Aggregation and Disaggregation
        /// events are removed along with their documents. Only when it has no such events is the
        /// item itself removed. 27 is recorded after both lookups.
        /// </summary>
        private async Task PerformMigrationStep27()
        {
            migrationRunning = true;
            try
            {
                var fakeParentItem = AppContext.Realm.Find<RItem>("ParentToBeDefined");

                if (fakeParentItem != null)
                {
                    Logger.LogInformation("MenuViewModel:PerformMigrationStep27 is removing FakeParentItemCode...");

                    await AppContext.Realm.WriteAsync(() =>
                    {
                        // Validity is re-checked inside the write because the item was found
                        // before the transaction began.
                        if (fakeParentItem.IsValid)
                        {
                            var parentEvents = fakeParentItem.Events.Where(e => e.EventType == "Aggregation" || e.EventType == "Disaggregation");

                            if (parentEvents.Any())
                            {
                                foreach (var e in parentEvents)
                                {
                                    if (e.Document != null)
                                    {
                                        AppContext.Realm.RemoveCascade(e.Document, false);
                                    }

                                    AppContext.Realm.RemoveCascade(e, true);
                                }
                            }
                            else
                            {
                                AppContext.Realm.RemoveCascade(fakeParentItem, true);
                            }
                        }
                    });
                }

                var spaceParentItem = AppContext.Realm.Find<RItem>("");

                if (spaceParentItem != null)
                {
                    Logger.LogInformation("MenuViewModel:PerformMigrationStep27 is removing parent item code with only space...");

                    await AppContext.Realm.WriteAsync(() =>
                    {
                        if (spaceParentItem.IsValid)
                        {
                            var parentEvents = spaceParentItem.Events.Where(e => e.EventType == "Aggregation" || e.EventType == "Disaggregation");

                            if (parentEvents.Any())
                            {
                                foreach (var e in parentEvents)
                                {
                                    if (e.Document != null)
                                    {
                                        AppContext.Realm.RemoveCascade(e.Document, false);
                                    }

                                    AppContext.Realm.RemoveCascade(e, true);
                                }
                            }
                            else
                            {
                                AppContext.Realm.RemoveCascade(spaceParentItem, true);
                            }
                        }
                    });
                }

                
                await AppContext.Realm.WriteAsync(() =>
                {
                    AppContext.Realm.Add(new RApplicationData { Key = "RealmPostMigration", Value = "27", KeepOnUnregister = true }, true);
                });
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MenuViewModel:PerformMigrationStep27 fails");
            }
            finally
            {
                migrationRunning = false;
            }
        }

        /// <summary>
        /// Rebuilds the local store: a first-sync push whose failure is only logged, a mandatory
        /// sync, a full data clear, then a manual sync and restoration of recent documents from
        /// backups. It returns true only when the final sync finishes without validation errors. A
        /// skipped or cancelled sync returns false, opening the result page when cancelled, so the
        /// caller records no version.
        /// </summary>
        private async Task<bool> RefreshDataBase(int migrationVersion, bool migrateTransactionalDocuments)
        {
            // Stays true until the local data has been cleared. An exception before that point
            // resets the stored migration version to 0, so the next call starts again at step 15.
            bool needStartBegining = true;

            try
            {
                Logger.LogInformation($"MenuViewModel:PerformMigrationStep{migrationVersion}.RefreshDataBase starts");

                var synchronizationResult = await DependencyService.Resolve<Func<FirstSyncEngine>>().Invoke().GoSynchronize(true);

                // Only logged; the mandatory sync still runs whatever this push returned.
                if (synchronizationResult == SyncResults.Skipped || synchronizationResult == SyncResults.Canceled)
                {
                    Logger.LogError("Fail to push event/document from SQLite database!");
                }

                var result = await syncEngineFactory().GoSynchronize(SyncTypes.Mandatory);

                if (result == SyncResults.Skipped)
                {
                    return false;
                }
                else if (result == SyncResults.Canceled)
                {
                    await NavigationService.Push<SynchronizationResultViewModel>();
                    return false;
                }

                Logger.LogInformation($"MenuViewModel:PerformMigrationStep{migrationVersion}.RefreshDataBase push documents/events done.");

                using (IProgressDialog dlg = PopupDialogs.ShowProgressDialog(Resources.DisplayActivity_PleaseWait, false))
                {
                    // Clears all local data before the manual sync fetches it again, which is why
                    // a failure after this point no longer resets the version.
                    DependencyService.Resolve<EnrollmentService>().ClearAllData(false);

                    dlg.Hide();

                    dlg.Dispose();

                    needStartBegining = false;

                    Logger.LogInformation($"MenuViewModel:PerformMigrationStep{migrationVersion}.RefreshDataBase backup done.");

                    result = await syncEngineFactory().GoSynchronize(SyncTypes.Manual);

                    if (result == SyncResults.Canceled)
                    {
                        await NavigationService.Push<SynchronizationResultViewModel>();
                        return false;
                    }
                    else if (!String.IsNullOrEmpty(AppContext.LastSynchronizationResults?.ValidationErrorSummary))
                    {
                        // With validation errors, the device's last sync date is set five days
                        // back and the server preparation and business-entity dates are cleared,
                        // so the next sync starts from a wider range. Documents are still
                        // restored, but the method returns false.
                        await AppContext.Realm.WriteAsync(() =>
                        {
                            var device = AppContext.Realm.All<RDevice>().SingleOrDefault();

                            device.LastSynchronizationDate = DateTimeOffset.UtcNow.AddDays(-5);
                            device.LastServerPreparationEventDate = null;
                            device.LastServerBusinessEntityDate = null;

                            AppContext.Realm.Add(device, true);
                        });

                        await RestoreTransactionalDocuments(migrateTransactionalDocuments);

                        await NavigationService.Push<SynchronizationResultViewModel>();

                        return false;
                    }

                    await RestoreTransactionalDocuments(migrateTransactionalDocuments);

                    Logger.LogInformation($"MenuViewModel:PerformMigrationStep{migrationVersion}.RefreshDataBase initial sync done.");

                    return true;
                }
            }
            catch (Exception)
            {
                if (needStartBegining)
                {
                    await AppContext.Realm.WriteAsync(() =>
                    {
                        AppContext.Realm.Add(new RApplicationData { Key = "RealmPostMigration", Value = "0", KeepOnUnregister = true }, true);
                    });
                }

                throw;
            }
        }

        /// <summary>
        /// Returns immediately when not asked to migrate documents; otherwise restores from the
        /// SQLite backup first and then from the Realm backup, under one progress dialog.
        /// </summary>
        private async Task RestoreTransactionalDocuments(bool migrateTransactionalDocuments)
        {
            if (!migrateTransactionalDocuments)
            {
                return;
            }

            using (var dlg = PopupDialogs.ShowProgressDialog(Resources.DisplayActivity_PleaseWait, false))
            {
                await RestoreTransactionalDocumentsFromSql();

                await RestoreTransactionalDocumentsFromRealm();
            }
        }

        /// <summary>
        /// Uses only the newest SQLite backup by last write time, and only if it was written today
        /// in UTC and belongs to the current tracking location. Documents within the retention
        /// period are copied with their properties. The unique id falls back to the numeric id as
        /// text, and business entities are kept only if the current store has them. Errors are
        /// logged and swallowed, so the migration continues without these documents.
        /// </summary>
        private async Task RestoreTransactionalDocumentsFromSql()
        {
            var localStorageManager = DependencyService.Resolve<Func<LocalStorageManager>>().Invoke();

            try
            {
                var storageService = DependencyService.Resolve<IStorageService>();
                string dataFolderPath = storageService.GetDataFolderPath();

                if (Directory.Exists(storageService.GetDataFolderPath()))
                {
                    var currDir = new DirectoryInfo(dataFolderPath);
                    var lastSQLiteBackup = currDir.GetFiles("Briveria_*.db").OrderByDescending(f => f.LastWriteTime).FirstOrDefault();

                    if (lastSQLiteBackup != null)
                    {
                        if (lastSQLiteBackup.LastWriteTimeUtc.Date == DateTime.UtcNow.Date)
                        {
                            Logger.LogInformation("MenuViewModel:RestoreTransactionalDocumentsFromSql started. File: {FILENAME}", lastSQLiteBackup.Name);
                            var dbFileName = Path.Combine(dataFolderPath, lastSQLiteBackup.Name);

                            // Points the local storage manager at the backup file before its
                            // storage is read; the storage is disposed in the finally block below.
                            localStorageManager.InstantiateDatabase(dbFileName);
                            var ls = localStorageManager.LocalStorage;

                            try
                            {
                                var lastSQLiteBackupTlCode = ls.FindTrackingLocation(false)?.Code;

                                if (AppContext.TrackingLocation?.Code != lastSQLiteBackupTlCode)
                                {
                                    Logger.LogInformation("MenuViewModel.Migration:RestoreTransactionalDocumentsFromSql. The file '{FILE}' is not from the tracking location '{TLCODE}'.", lastSQLiteBackup.Name, AppContext.TrackingLocation?.Code);
                                    return;
                                }

                                var documentsToMIgrate = ls.GetTransactionalDocumentsToMigrate(AppContext.DeviceSettings.TransactionalDataRetentionPeriod);

                                await AppContext.Realm.WriteAsync(() =>
                                {
                                    foreach (var doc in documentsToMIgrate)
                                    {
                                        var transactionalDoc = new RDocument
                                        {
                                            DocumentUid = doc.DocumentUid ?? doc.Id.ToString(),
                                            CreationDateTimeUtc = doc.CreationDateTimeUtc,
                                            DocumentNumber = doc.DocumentNumber,
                                            Reference = doc.Reference,
                                            SystemCode = doc.SystemCode,
                                            IsSynchronized = doc.IsSynchronized,
                                            DocumentType = doc.DocumentType,
                                        };

                                        foreach (var dp in doc.DocumentProperties?.ToList() ?? new())
                                        {
                                            transactionalDoc.Properties.Add(new RProperty { Name = dp.Name, Value = dp.Value });
                                        }

                                        foreach (var businessEntity in doc.BusinessEntities?.ToList() ?? new())
                                        {
                                            var entity = FindBusinessEntity(businessEntity);

                                            if (entity != null)
                                            {
                                                transactionalDoc.BusinessEntities.Add(entity);
                                            }
                                        }

                                        // Added with update enabled, so a document with the same
                                        // key already in the store is replaced.
                                        AppContext.Realm.Add(transactionalDoc, true);
                                    }
                                });

                                Logger.LogInformation("MenuViewModel:RestoreTransactionalDocumentsFromSql done. {NUMBER} documents imported.", documentsToMIgrate.Count());
                            }
                            finally
                            {
                                (ls as IDisposable)?.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MenuViewModel.Migration:RestoreTransactionalDocumentsFromSql");
            }
        }

        /// <summary>
        /// Uses only the newest Realm backup written today in UTC whose device tracking location
        /// matches the current one. It imports invoices and payment receipts created within the
        /// retention period, oldest first. For example, a period of 30 keeps documents newer than
        /// now minus 30 days. Errors are logged and swallowed.
        /// </summary>
        private async Task RestoreTransactionalDocumentsFromRealm()
        {
            try
            {
                var storageService = DependencyService.Resolve<IStorageService>();
                string dataFolderPath = storageService.GetDataFolderPath();

                if (Directory.Exists(storageService.GetDataFolderPath()))
                {
                    var currDir = new DirectoryInfo(dataFolderPath);
                    var lastRealmBackup = currDir.GetFiles("Briveria_*.realm").OrderByDescending(f => f.LastWriteTime).FirstOrDefault();

                    if (lastRealmBackup != null)
                    {
                        if (lastRealmBackup.LastWriteTimeUtc.Date == DateTime.UtcNow.Date)
                        {
                            Logger.LogInformation("MenuViewModel:RestoreTransactionalDocumentsFromRealm started. File: {FILENAME}", lastRealmBackup.Name);
                            var realmGateFileName = Path.Combine(dataFolderPath, lastRealmBackup.Name);

                            var realmGateBackup = DependencyService.Resolve<RealmGate>();

                            var documents = new List<RDocument>();

                            // The backup instance stays open while its documents are converted and
                            // written, because objects read from a Realm can only be used while
                            // that instance is open.
                            using (var backupRealm = await realmGateBackup.GetBackupInstance(realmGateFileName))
                            {
                                var lastRealmBackupTlCode = backupRealm.All<RDevice>().FirstOrDefault()?.TrackingLocation?.Code;

                                if (AppContext.TrackingLocation?.Code != lastRealmBackupTlCode)
                                {
                                    Logger.LogInformation("MenuViewModel.Migration:RestoreTransactionalDocumentsFromRealm. The file '{FILE}' is not from the tracking location '{TLCODE}'.", lastRealmBackup.Name, AppContext.TrackingLocation?.Code);
                                    return;
                                }

                                var retentionDate = DateTimeOffset.UtcNow.AddDays(AppContext.DeviceSettings.TransactionalDataRetentionPeriod * (-1));
                                var invoiceType = DocumentTypes.Invoice.ToString();
                                var paymentReceiptType = DocumentTypes.PaymentReceipt.ToString();

                                var migratedDocs =
                                    backupRealm.All<RDocument>().Where(d =>
                                        (d.DocumentType == invoiceType || d.DocumentType == paymentReceiptType) &&
                                        d.CreationDateTimeUtc > retentionDate).OrderBy(d => d.CreationDateTimeUtc).ToList();

                                foreach (var doc in migratedDocs)
                                {
                                    // Backup objects belong to the backup Realm, so each is copied
                                    // into a new, unmanaged RDocument that the current Realm can
                                    // add.
                                    var transactionalDoc = ConvertToRDocument(doc);

                                    documents.Add(transactionalDoc);
                                }

                                await AppContext.Realm.WriteAsync(() =>
                                {
                                    foreach (var doc in documents)
                                    {
                                        AppContext.Realm.Add(doc, true);
                                    }

                                });

                                Logger.LogInformation("MenuViewModel:RestoreTransactionalDocumentsFromRealm done. {NUMBER} documents imported.", documents.Count());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "MenuViewModel.Migration:RestoreTransactionalDocumentsFromRealm");
            }
        }

        /// <summary>
        /// A copy of a backup's document for the current store: its fields, properties and quantities, and the business
        /// entities the current store knows.
        /// </summary>
        RDocument ConvertToRDocument(RDocument document)
        {
            // Scalar fields are copied directly. Properties and quantities are rebuilt as new
            // objects, and business entities are looked up by id in the current store, so entities
            // missing there are dropped instead of being copied from the backup.
            var copy = new RDocument
            {
                DocumentUid = document.DocumentUid,
                DocumentNumber = document.DocumentNumber,
                DocumentType = document.DocumentType,
                Reference = document.Reference,
                OverTracked = document.OverTracked,
                FullyTracked = document.FullyTracked,
                CreatedOnMobile = document.CreatedOnMobile,
                EventPreparation = document.EventPreparation,
                OrderInfoCancelled = document.OrderInfoCancelled,
                DispatchAdviceTrack = document.DispatchAdviceTrack,
                CreationDateTimeUtc = document.CreationDateTimeUtc,
                SystemCode = document.SystemCode,
                IsSynchronized = document.IsSynchronized,
                EventPreparationDocumentUid = document.EventPreparationDocumentUid,
                TrackingType = document.TrackingType,
            };
            foreach (var property in document.Properties)
                copy.Properties.Add(new RProperty { Name = property.Name, Value = property.Value });
            foreach (var quantity in document.Quantities)
                copy.Quantities.Add(new RDocQuantity { ProductCode = quantity.ProductCode, OrderedQuantity = quantity.OrderedQuantity, TrackedQuantity = quantity.TrackedQuantity, Comment = quantity.Comment });
            foreach (var businessEntity in document.BusinessEntities)
            {
                var entity = AppContext.Realm.Find<RBusinessEntity>(businessEntity.Id);
                if (entity != null)
                    copy.BusinessEntities.Add(entity);
            }
            return copy;
        }

        /// <summary>
        /// Looks up the current store's entity by the id of the SQLite entity; a null result makes
        /// RestoreTransactionalDocumentsFromSql skip that link.
        /// </summary>
        [Obsolete]
        RBusinessEntity FindBusinessEntity(BusinessEntity businessEntity) => AppContext.Realm.Find<RBusinessEntity>(businessEntity.Id);
    }
}
