/*
 * Builds the scanner for a chosen scan engine and keeps it as the current scanner.
 * InitializeScanner first disconnects and releases any scanner it made before, picks the engine
 * class for the ScannerType and gives it a logger of its own type plus the dependencies it needs,
 * then turns all symbologies on and applies the 1D setting before storing it. The injected
 * services are only held to be passed on to the engines.
 */
using System;
using System.Linq;
using Android.App;
using Evribex.Tracking.Logistic.Mobile.Droid.Scanner.Cognex;
using Evribex.Tracking.Logistic.Mobile.Droid.Scanner.Manatee;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Scanner;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner
{
    /// <summary>
    /// Makes the scanner manager of the scan engine chosen in the settings and keeps it as the current scanner;
    /// the previous scanner is disconnected and released.
    /// </summary>
    public class AndroidScannerManager : IScannerManager
    {
        private readonly ILoggerFactory loggerFactory;
        private readonly Activity activity;
        private readonly IScannerUserNotification scannerUserNotification;
        private readonly IScannerInit scannerInit;
        private readonly IRestarter restarter;
        private readonly INavigationService navigationService;

        public AndroidScannerManager(ILoggerFactory loggerFactory, Activity activity, IScannerUserNotification scannerUserNotification, IScannerInit scannerInit,
            IRestarter restarter, INavigationService navigationService)
        {
            this.restarter = restarter;
            this.navigationService = navigationService;
            this.loggerFactory = loggerFactory;
            this.activity = activity;
            this.scannerUserNotification = scannerUserNotification;
            this.scannerInit = scannerInit;
        }

        /// <summary>
        /// Null until the first InitializeScanner; when that call throws for an unlisted type, the
        /// previous scanner has already been released but is still held here.
        /// </summary>
        public IScanner CurrentScanner { get; private set; }

        public IScanner InitializeScanner(ScannerType type)
        {
            if (CurrentScanner != null)
            {
                CurrentScanner.Disconnect();
                CurrentScanner.Release();
            }

            // Both Honeywell types share one class, which gets the type to tell them apart; a type
            // with no arm throws NotSupportedException before CurrentScanner is reassigned.
            ScannerBase scanner = type switch
            {
                ScannerType.Camera => new ManateeWorksScannerManager(loggerFactory.CreateLogger<ManateeWorksScannerManager>(), activity, navigationService, scannerUserNotification),
                ScannerType.MockFile => new MockFileScannerManager(loggerFactory.CreateLogger<MockFileScannerManager>(), activity, scannerUserNotification),
                ScannerType.Honeywell2D or ScannerType.Honeywell1D =>
                    new HoneywellScannerManager(loggerFactory.CreateLogger<HoneywellScannerManager>(), activity, scannerUserNotification, type),
                ScannerType.COGNEX_MXDEVICE => new CognexMXSerieDeviceManager(loggerFactory.CreateLogger<CognexMXSerieDeviceManager>(), activity, scannerUserNotification, scannerInit),
                ScannerType.COGNEX_DATAMANDEVICE =>
                    new CognexDatamanDeviceScannerManager(loggerFactory.CreateLogger<CognexDatamanDeviceScannerManager>(), activity, scannerUserNotification, scannerInit),
                ScannerType.INTERNAL_IMAGER => new ZebraDataWedgeImagerScannerManager(loggerFactory.CreateLogger<ZebraDataWedgeImagerScannerManager>(), activity, scannerUserNotification, restarter),
                ScannerType.INTERNAL_CAMERA => new ZebraDataWedgeCameraScannerManager(loggerFactory.CreateLogger<ZebraDataWedgeCameraScannerManager>(), activity, scannerUserNotification, restarter),
                ScannerType.Impl_ZebraDataWedge_RS5100 =>
                    new ZebraDataWedgeRS5100ScannerManager(loggerFactory.CreateLogger<ZebraDataWedgeRS5100ScannerManager>(), activity, scannerUserNotification, restarter, scannerInit),
                // No setting names a tag filter: the reader keeps every decoded tag.
                ScannerType.ZEBRA_RFD2000 => new ZebraRFD2000ScannerManager(loggerFactory.CreateLogger<ZebraRFD2000ScannerManager>(), activity, scannerInit, scannerUserNotification, ".*"),
                ScannerType.Datalogic => new DataLogic.DataLogicScannerManager(loggerFactory.CreateLogger<DataLogic.DataLogicScannerManager>(), activity, scannerUserNotification),
                ScannerType.Urovo => new UrovoScannerManager(loggerFactory.CreateLogger<UrovoScannerManager>(), activity, scannerUserNotification),
                _ => throw new NotSupportedException($"No scan engine {type} on this device.")
            };

            // Every symbology of the engine on, each stored per type, so that an engine that applies only its stored
            // states when it connects (Datalogic, Urovo) turns them on too; the app's 1D setting still filters reads.
            scanner.SetAllSymbologiesEnabled(true);
            // Distinct skips repeated values, since an enum with aliased names returns one entry
            // per name and the same value would otherwise be set twice.
            foreach (CodeType symbology in Enum.GetValues<CodeType>().Distinct())
                scanner.SetSymbologyEnabled(symbology, true);
            // Read with "False" as the default and compared ignoring case: "true" or "TRUE" turns
            // 1D on, while "1", "yes" or a missing key leaves it off. It runs after the loop
            // above, so it has the last word on 1D symbologies.
            scanner.Set1DSymbolsEnabled(string.Equals(scannerInit.Value("Enable1DSymbology", bool.FalseString), bool.TrueString, StringComparison.OrdinalIgnoreCase));
            // The assignment stores the scanner and returns it in one step.
            return CurrentScanner = scanner;
        }
    }
}
