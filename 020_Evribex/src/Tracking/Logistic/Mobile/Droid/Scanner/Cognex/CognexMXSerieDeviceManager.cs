/*
 * Specialises the base manager for MX-series devices. It takes its configuration file name from
 * the scanner init settings and falls back to the name built from device type and firmware when
 * that setting is empty. Its Notify maps notification types to a beep count and a vibration length
 * and, unlike the DataMan manager, never calls base.Notify. Continuous scanning gets a fixed
 * timeout of 30000.
 */
namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner.Cognex
{
	using global::Android.App;
	using Evribex.Cognex.MXDevice;
	using Evribex.Tracking.Logistic.Mobile.Enums;
    using Evribex.Tracking.Logistic.Mobile.Scanner.Cognex;
    using Evribex.Tracking.Logistic.Mobile.Scanner;
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Concrete implementation for Cognex devices: MX100, MX50 and Memor 10
    /// </summary>
    public class CognexMXSerieDeviceManager : BaseCognexDeviceScannerManager
    {
        private string _configurationFile;
        /// <summary>
        /// Filled lazily. A null or empty value is replaced by the base name on first read and kept
        /// from then on, so later changes of device type or firmware no longer affect it.
        /// </summary>
        protected override string ConfigurationFile { get
            {
                if (string.IsNullOrEmpty(_configurationFile))
                {
                    _configurationFile = base.ConfigurationFile;    
                }

                return _configurationFile;
            }
        }

        public CognexMXSerieDeviceManager(ILogger logger, Activity activity, IScannerUserNotification scannerUserNotification, IScannerInit scannerInit) : 
            base(logger, 
                activity, 
                scannerUserNotification, 
                scannerInit,
                new MXDeviceInitSettings()
                {
                    DeviceType = MXDeviceType.MXDevice, 
                    AutobatteryOptimization = false,
                    DeviceActivity = activity
                })
        {
            // A configured name still has to contain the device type and firmware, or
            // ReadDataManSettingsFromFile rejects it.
            this._configurationFile = scannerInit.ConfigurationFile;
        }

        public override ScannerType GetScannerType()
        {
            return ScannerType.COGNEX_MXDEVICE;
        }

        public override void Notify(ScannerNotificationType type)
        {
            int numBeepsForNotification = 0;
            int vibrationDuration = 0;
            // Error gives 2 beeps and 500 ms, Warning 3 and 1000 ms, and Barcode 1 and 100 ms.
            // Card sets 250 ms but 0 beeps, so the check below skips both its vibration and its
            // beep.
            switch (type)
            {
                case ScannerNotificationType.Error:
                    numBeepsForNotification = 2;
                    vibrationDuration = 500;
                    break;
                case ScannerNotificationType.Warning:
                    numBeepsForNotification = 3;
                    vibrationDuration = 1000;
                    break;
                case ScannerNotificationType.Card:
                    numBeepsForNotification = 0;
                    vibrationDuration = 250;
                    break;
                case ScannerNotificationType.Barcode:
                    numBeepsForNotification = 1;
                    vibrationDuration = 100;
                    break;
            }

            this.Logger.LogDebug("CognexMXSerieDeviceManager:Beep Beep called by Briveria: scanType={SCANTYPE} vibration={DURATION}, beeps={NUMBEEP}", type.ToString(),vibrationDuration, numBeepsForNotification);
            if (numBeepsForNotification > 0)
            {
                this.Vibrate(vibrationDuration);

                // Always beep with 2 module level
                int level = 2;
                MXDevice.MXDeviceInstance.Beep(numBeepsForNotification, level);
            }
        }

        public override int? GetContinuousScanTimeout()
        {
            return 30000;
        }
    }
}
