/*
 * Gathers read-only diagnostic facts for an About screen and exposes them as bindable properties:
 * location and device codes, app version, main and stock database sizes, record counts, last stock
 * sync time and scanner details. Everything is computed once in the constructor from AppContext
 * and the injected storage service. When stock control is enabled, a stock Realm instance is
 * opened and closed just to read the sync date. Three commands send a crash dump with or without
 * databases, or open the EULA and privacy page. Most setters go through SetProperty, so bound
 * views are notified of each value.
 */
using System.Linq;
using System.Resources;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.Logging;
using Realms;
using Xamarin.Essentials;
using Xamarin.Forms;
using SynchronizationModes = Evribex.Tracking.Logistic.Mobile.Synchronization.SynchronizationModes;


namespace Evribex.Tracking.Logistic.Mobile
{
    using System;
    using Evribex.Tracking.Logistic.Mobile.Synchronization;

    public class AboutViewModel : BasePageViewModel
    {
        private readonly CrashDumpService crashDumpService;
        /// <summary>
        /// Source of stock Realm instances; each instance obtained here is disposed as soon as the
        /// stock sync date has been read.
        /// </summary>
        private readonly RealmStockGate realmStockGate;

        private string tlCode = string.Empty;

        private string deviceCode = string.Empty;

        private string appVersion = string.Empty;

        private string databaseVersion = string.Empty;

        private string databaseSize = string.Empty;

        private string stockDatabaseSize = string.Empty;

        private string stockDatabaseItemsNumber = string.Empty;

        private string stockSyncDate = string.Empty;

        private string totalBusinessEntities = string.Empty;

        private string totalProducts = string.Empty;

        /// <summary>
        /// Stays empty unless the synchronizer is in RestartTraverse mode, and
        /// NextAutomatedSyncAtVisible treats empty as hidden.
        /// </summary>
        private string specifiedSyncTime = string.Empty;

        public AboutViewModel(
            IStorageService storageService,
            ILogger<AboutViewModel> logger,
            IScannerManager scannerManager,
            IDeviceInfo deviceInfo,
            Synchronizer syncManager,
            CrashDumpService crashDumpService,
            RealmStockGate realmStockGate) : base(logger)
        {
            // StorageService must be assigned before DisplayDbInformation runs below, because the
            // database sizes are read through it.
            StorageService = storageService;
            DeviceInfo = deviceInfo;
            this.crashDumpService = crashDumpService;
            this.realmStockGate = realmStockGate;

            // The scheduled sync window is formatted from the synchronizer's two times only in
            // RestartTraverse mode; otherwise the field keeps its empty default and the row stays
            // hidden.
            if (syncManager.IsOnSpecificSynchronizationMode(SynchronizationModes.RestartTraverse))
            {
                this.SpecifiedSyncTime = string.Format(Properties.Resources.About_SpecifiedSyncTime, syncManager.SpecifiedSyncTime, syncManager.SpecifiedMaxSyncTime);
            }

            // Falls back to the resource text for an undefined code when no tracking location is
            // set.
            this.TlCode = AppContext.TrackingLocation?.Code ?? Properties.Resources.TLCode_NotDefined;
            this.DeviceCode = AppContext.DeviceCode;
            // Version then build in parentheses, e.g. a version of 1.0 with build 5 gives "1.0
            // (5)".
            this.AppVersion = deviceInfo.PackageVersion + " (" + deviceInfo.PackageBuildNumber + ")";

            // Fills the database version, sizes and counts, plus the stock size and sync date when
            // stock is enabled, in one pass.
            this.DisplayDbInformation();

            // When the descriptor is null, HasScannerDescriptor is false so the view can hide the
            // scanner details.
            this.ScannerDescriptor = scannerManager.CurrentScanner.GetDescriptor();

            this.SendFeedbackCommand = new SimpleCommand(this.DoSendFeedback);
            this.SendFullFeedbackCommand = new SimpleCommand(this.DoSendFullFeedback);
            this.ShowEulaPrivacyCommand = new Command(this.ShowEulaPrivacy);
        }

        public SimpleCommand SendFeedbackCommand { get; set; }

        public SimpleCommand SendFullFeedbackCommand { get; set; }

        public Command ShowEulaPrivacyCommand { get; set; }

        public string SpecifiedSyncTime
        {
            get
            {
                return this.specifiedSyncTime;
            }
            private set
            {
                // NextAutomatedSyncAtVisible has no field of its own and is derived from
                // specifiedSyncTime, so its change must be raised here by hand.
                this.SetProperty( ref this.specifiedSyncTime, value );
                this.RaisePropertyChanged(nameof(NextAutomatedSyncAtVisible));
            }
        }

        public bool NextAutomatedSyncAtVisible
        {
            get
            {
                // True only for non-empty text; the constructor leaves the text empty outside
                // RestartTraverse mode.
                return this.specifiedSyncTime != string.Empty;
            }
        }

        public string TlCode
        {
            get
            {
                return this.tlCode;
            }
            set
            {
                this.SetProperty(ref this.tlCode, value);
            }
        }

        public string DeviceCode
        {
            get
            {
                return this.deviceCode;
            }
            set
            {
                this.SetProperty(ref this.deviceCode, value);
            }
        }

        public string AppVersion
        {
            get
            {
                return this.appVersion;
            }
            set
            {
                this.SetProperty( ref this.appVersion, value );
            }
        }

        /// <summary>
        /// Feature names of the current device, sorted and comma-joined, e.g. Scan and Label give
        /// "Label, Scan"; recomputed on every read with no change notification.
        /// </summary>
        public string ActiveFeatures => string.Join(", ", AppContext.CurrentDevice.Features.Select(f => f.FeatureName).OrderBy(f => f));

        public string DatabaseVersion
        {
            get
            {
                return this.databaseVersion;
            }
            set
            {
                this.SetProperty( ref this.databaseVersion, value );
            }
        }

        public string DatabaseSize
        {
            get
            {
                return this.databaseSize;
            }
            private set
            {
                this.SetProperty( ref this.databaseSize, value );
            }
        }

        public string StockDatabaseSize
        {
            get
            {
                return this.stockDatabaseSize;
            }
            private set
            {
                this.SetProperty( ref this.stockDatabaseSize, value );
            }
        }

        public string StockDatabaseItemsNumber
        {
            get
            {
                return this.stockDatabaseItemsNumber;
            }
            private set
            {
                this.SetProperty( ref this.stockDatabaseItemsNumber, value );
            }
        }

        public string StockSyncDate
        {
            get
            {
                return this.stockSyncDate;
            }
            private set
            {
                this.SetProperty( ref this.stockSyncDate, value );
            }
        }

        /// <summary>
        /// Any stock control mode other than Disabled counts as enabled and gates the stock size
        /// and sync date.
        /// </summary>
        public bool StockEnabled => AppContext.DeviceSettings.StockControl != StockControlMode.Disabled;

        public string TotalBusinessEntities
        {
            get
            {
                return this.totalBusinessEntities;
            }
            private set
            {
                this.SetProperty( ref this.totalBusinessEntities, value );
            }
        }

        public string TotalProducts
        {
            get
            {
                return this.totalProducts;
            }
            private set
            {
                this.SetProperty( ref this.totalProducts, value );
            }
        }

        public ScannerDescriptor ScannerDescriptor { get; }

        public bool HasScannerDescriptor => this.ScannerDescriptor != null;

        public IStorageService StorageService { get; }

        public IDeviceInfo DeviceInfo { get; }

        private async void DoSendFeedback()
        {
            DeviceDisplay.KeepScreenOn = true;
            // The screen is kept on while the dump is sent without the databases, then released.
            await this.crashDumpService.SendCrashDump(includeDatabases: false);
            DeviceDisplay.KeepScreenOn = false;
        }

        private async void DoSendFullFeedback()
        {
            DeviceDisplay.KeepScreenOn = true;
            // Same as DoSendFeedback, but asks the crash dump service to include the databases.
            await this.crashDumpService.SendCrashDump(includeDatabases: true);
            DeviceDisplay.KeepScreenOn = false;
        }

        private async void ShowEulaPrivacy()
        {
            await this.NavigationService.Push<EulaPrivacyPolicyViewModel>();
        }

        private void DisplayDbInformation()
        {
            this.DatabaseVersion = string.Format("R-{0}", 30);
            // The main database size is read from the Realm path given by the storage service.
            this.DatabaseSize = this.DisplayDatabaseSize(this.StorageService.GetRealmPath());
            this.DisplayTotalBusinessEntities();
            this.DisplayTotalProducts();
            if (this.StockEnabled)
            {
                this.StockDatabaseSize = this.DisplayDatabaseSize(this.StorageService.GetRealmStockPath());
                // A stock Realm is opened only to read the sync info and is disposed right after,
                // since the view keeps just the formatted string.
                using (var realmStock = realmStockGate.GetInstance())
                {
                    this.DisplayStockSyncDate(realmStock);
                }
            }
        }

        private void DisplayTotalBusinessEntities()
        {
            // Counts every business entity in the shared app Realm, with no filter.
            var totalBusinessEntity = AppContext.Realm.All<RBusinessEntity>().Count();
            this.TotalBusinessEntities = totalBusinessEntity.ToString();
        }

        private void DisplayTotalProducts()
        {
            // Rows with a ProductId of zero or less are skipped; ToList brings the remaining rows
            // into memory so GroupBy runs in LINQ to Objects rather than against Realm.
            var products = AppContext.Realm.All<RProduct>()
                .Where(p => p.ProductId > 0)
                .ToList()
                .GroupBy(p => new { p.CustomerCode, p.ProductCode });

            // Counts distinct customer and product code pairs, not rows: rows (A,1), (A,1) and
            // (B,1) give 2.
            this.TotalProducts = products.Count().ToString();
        }

        private string DisplayDatabaseSize( string dbPath)
        {
            var displayString = string.Empty;
            try
            {
                // Set first so that, if reading the size throws, the catch leaves this unknown
                // text as the result.
                displayString = Properties.Resources.About_DatabaseSizeUnknown;
                // Bytes are divided by 1024 twice to get megabytes with two decimals, e.g.
                // 5,242,880 bytes become 5.00 before going into the resource format.
                displayString = string.Format(
                    Properties.Resources.About_DatabaseSizeFormat,
                    (this.StorageService.GetDatabaseSize(dbPath) / 1024f / 1024f).ToString("0.00"));
            }
            catch (Exception ex)
            {
                this.Logger.LogError(ex,"AboutViewModel:DisplayStockDatabaseSize");
            }

            return displayString;
        }

        private void DisplayStockSyncDate(Realm stockRealm)
        {
            if (AppContext.DeviceSettings.StockControl == StockControlMode.Disabled)
            {
                return;
            }

            var stockSyncInfo = string.Empty;
            try
            {
                // Single throws when there is no sync info record or more than one; both cases
                // land in the catch and show the unknown text.
                var stockMovementInfo = stockRealm.All<RStockSyncInfo>().Single();
                var movementSyncDate = stockMovementInfo.LastStockMovementSyncDate;
                if (movementSyncDate.HasValue)
                {
                    // The stored date is converted to the device's local time zone and shown in
                    // the general date/time pattern of the current culture.
                    stockSyncInfo = TimeZoneInfo.ConvertTime(movementSyncDate.Value, TimeZoneInfo.Local).ToString("G");
                }
                else
                {
                    stockSyncInfo = Properties.Resources.About_StockSyncDateUnknown;
                }
            }
            catch (Exception ex)
            {
                this.Logger.LogError(ex, "AboutViewModel:DisplayStockSyncDate");
                stockSyncInfo = Properties.Resources.About_StockSyncDateUnknown;
            }
            finally
            {
                // Assigned in finally so the property is set on every path, whether the read
                // succeeded or failed.
                this.StockSyncDate = stockSyncInfo;
            }
        }
    }
}
