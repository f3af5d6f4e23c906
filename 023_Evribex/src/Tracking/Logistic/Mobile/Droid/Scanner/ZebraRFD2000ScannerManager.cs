/*
 * Configures the shared reader device for the Zebra RFD2000, with EPC decoding, a caller-supplied
 * code regex filter and automatic battery optimisation off. It reports a fixed continuous-scan
 * timeout but no continuous-scan capability.
 */
using Android.App;
using Evribex.Tracking.Logistic.Mobile.Droid.Scanner.Cognex;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Microsoft.Extensions.Logging;
using Evribex.Tracking.Logistic.Mobile.Scanner;
using Evribex.Zebra.MXDevice;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner
{
    public class ZebraRFD2000ScannerManager : BaseRD2ScannerManager
    {
        /// <summary>
        /// Takes scannerInit before scannerUserNotification, but passes them to the base
        /// constructor in the order it expects. The device settings are built here, so InitDevice
        /// receives them during base construction.
        /// </summary>
        public ZebraRFD2000ScannerManager(ILogger logger, Activity activity, IScannerInit scannerInit,
            IScannerUserNotification scannerUserNotification, string regEx) : base(logger, activity, scannerUserNotification, scannerInit, new MXDeviceInitSettings
        {
            UseEPCDecoder = true, DeviceType = MXDeviceType.Zebra_RFD2000, DoubleReadTimeout = 5,
            CodeRegexpFilter = regEx, AutobatteryOptimization = false, DeviceActivity = activity
        })
        {
        }

        public override ScannerType GetScannerType()
        {
            return ScannerType.ZEBRA_RFD2000;
        }

        public override int? GetContinuousScanTimeout()
        {
            return 30000;
        }

        /// <summary>
        /// Overrides the base device-type check, so this manager never reports continuous scanning,
        /// whatever type string the device reports.
        /// </summary>
        public override bool HasScanContinuoslyCapability()
        {
            return false;
        }
    }
}
