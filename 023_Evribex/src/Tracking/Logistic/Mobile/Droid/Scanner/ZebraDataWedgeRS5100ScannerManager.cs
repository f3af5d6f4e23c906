using Android.App;
using Evribex.Tracking.Logistic.Mobile.Scanner;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner
{
    /// <summary>
    /// Zebra DataWedge Scanner Manager for RS5100 Ring Scanners
    /// </summary>
    public class ZebraDataWedgeRS5100ScannerManager : BaseZebraDataWedgeScannerManager
    {
        /// <summary>
        /// Adds no setup of its own; every dependency goes straight to the shared base manager.
        /// </summary>
        public ZebraDataWedgeRS5100ScannerManager(
            ILogger logger,
            Activity activity,
            IScannerUserNotification scannerUserNotification,
            IRestarter restarter,
            IScannerInit scannerInit)
            : base(logger, activity, scannerUserNotification, restarter)
        {
        }

        /// <summary>
        /// Zebra uses the scannerId attribute to specify and identify the scanner to enable or disable.
        /// This ID is in the format "DevType:Address".
        /// </summary>
        protected override string ScannerIdentifier => "BLUETOOTH_RS5100";

        public override Enums.ScannerType GetScannerType() => Enums.ScannerType.Impl_ZebraDataWedge_RS5100;

        /// <summary>
        /// Reports this scanner as able to scan continuously, which makes the timeout below apply
        /// to it.
        /// </summary>
        public override bool HasScanContinuoslyCapability() => true;

        /// <summary>
        /// Milliseconds: 30000 is 30 seconds. Unlike the continuous-scan capability, this is
        /// nullable, so another scanner type could return null instead of a number.
        /// </summary>
        public override int? GetContinuousScanTimeout() => 30000;
    }
}
