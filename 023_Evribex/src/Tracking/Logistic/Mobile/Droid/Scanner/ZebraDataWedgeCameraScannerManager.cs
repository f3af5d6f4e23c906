/*
 * Ties the DataWedge-based manager to the built-in camera by supplying the INTERNAL_CAMERA
 * identifier and scanner type, and reports that continuous scanning is not available.
 */
using Android.App;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Microsoft.Extensions.Logging;
using Evribex.Tracking.Logistic.Mobile.Droid.Scanner;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner
{
    public class ZebraDataWedgeCameraScannerManager : BaseZebraDataWedgeScannerManager
    {
        public ZebraDataWedgeCameraScannerManager(ILogger logger, Activity activity, IScannerUserNotification scannerUserNotification, IRestarter restarter) : base(logger, activity, scannerUserNotification, restarter)
        {
        }

        /// <summary>
        /// Fixed identifier that this subclass hands to the base manager to select the camera.
        /// </summary>
        protected override string ScannerIdentifier => "INTERNAL_CAMERA";

        public override ScannerType GetScannerType()
        {
            return ScannerType.INTERNAL_CAMERA;
        }

        public override bool HasScanContinuoslyCapability()
        {
            return false;
        }
    }
}
