/*
 * Ties the DataWedge-based manager to the built-in imager by supplying the INTERNAL_IMAGER
 * identifier and scanner type. It reports continuous scanning as available, with a fixed timeout.
 */
using Android.App;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Microsoft.Extensions.Logging;
using Evribex.Tracking.Logistic.Mobile.Droid.Scanner;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner
{
    public class ZebraDataWedgeImagerScannerManager : BaseZebraDataWedgeScannerManager
    {
        public ZebraDataWedgeImagerScannerManager(ILogger logger, Activity activity, IScannerUserNotification scannerUserNotification, IRestarter restarter) : base(logger, activity, scannerUserNotification, restarter)
        {
        }

        protected override string ScannerIdentifier => "INTERNAL_IMAGER";

        public override ScannerType GetScannerType()
        {
            return ScannerType.INTERNAL_IMAGER;
        }

        public override bool HasScanContinuoslyCapability()
        {
            return true;
        }

        /// <summary>
        /// Returns a fixed 30000 rather than null, so a timeout is reported alongside the
        /// continuous capability above.
        /// </summary>
        public override int? GetContinuousScanTimeout()
        {
            return 30000;
        }
    }
}
