/*
 * Specialises the base manager for a DataMan device reached over the network. The constructor
 * builds init settings with the DataMan device type and an address taken from the scanner init
 * values. StartScanning records the requested mode, so that a Card notification in continuous mode
 * gets no sound or vibration. Notify maps notification types to device beep counts and then always
 * calls the base Notify.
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
    /// Concrete implementation for Cognex DataMan devices
    /// </summary>
    public class CognexDatamanDeviceScannerManager : BaseCognexDeviceScannerManager
    {
        /// <summary>
        /// Set on each StartScanning call and read by GetNotificationEffect. It holds the enum's
        /// default value until the first scan.
        /// </summary>
        private ScannerMode _scannerMode;

        public CognexDatamanDeviceScannerManager(ILogger logger, Activity activity, IScannerUserNotification scannerUserNotification, IScannerInit scannerInit) : 
            base(logger, 
                activity,
                scannerUserNotification,
                scannerInit,
                new MXDeviceInitSettings()
                {
                    DeviceType = MXDeviceType.DatamanDevice,
                    DeviceIPAddress = scannerInit.Value("CameraNetworkAddress", "192.168.1.2"),
                    AutobatteryOptimization = false,
                    DeviceActivity = activity
                })
        {
        }

        public override void StartScanning(ScannerMode scannerMode = ScannerMode.OneShot)
        {
            // The mode is stored before the base call, so notifications raised while the scan
            // starts already see it.
            this._scannerMode = scannerMode;
            base.StartScanning(scannerMode);
        }

        public override ScannerType GetScannerType()
        {
            return ScannerType.COGNEX_DATAMANDEVICE;
        }

        protected override void GetNotificationEffect(ScannerNotificationType type, out string soundEffect, out int vibrationDuration)
        {
            // Only Card in continuous mode is silenced. Every other combination uses the base
            // effect.
            if (type == ScannerNotificationType.Card && this._scannerMode == ScannerMode.Continuous)
            {
                soundEffect = string.Empty;
                vibrationDuration = 0;
                return;
            }

            base.GetNotificationEffect(type, out soundEffect, out vibrationDuration);
        }

        public override void Notify(ScannerNotificationType type)
        {
            this.Logger.LogDebug("CognexDatamanDeviceScannerManager:Beep Beep called by Briveria");

            // For MX100 valid settings are from 0 (Good Read) up to 3 (Task Completed)
            var numBeepsForNotification = 0;
            // Error gives 2 beeps, Warning 3 and Barcode 1. Card and any other type stay at 0 and
            // skip the device beep, though base.Notify still runs.
            switch (type)
            {
                case ScannerNotificationType.Error:
                    numBeepsForNotification = 2;
                    break;
                case ScannerNotificationType.Warning:
                    numBeepsForNotification = 3;
                    break;
                case ScannerNotificationType.Card:
                    numBeepsForNotification = 0;
                    break;
                case ScannerNotificationType.Barcode:
                    numBeepsForNotification = 1;
                    break;
            }

            if (numBeepsForNotification > 0) {
                // Always beep with 2 module level
                var level = 2;

                MXDevice.MXDeviceInstance.Beep(numBeepsForNotification, level);
            }
            base.Notify(type);
        }
    }
}
