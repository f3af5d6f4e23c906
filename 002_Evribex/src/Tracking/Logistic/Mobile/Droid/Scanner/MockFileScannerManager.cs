/*
 * Android scanner managers that keep the device screen awake during scanning, plus a mock file
 * scanner. BaseAndroidScannerManager sets the window's KeepScreenOn flag when StartScanning is
 * called in ContinuousUntilCancel mode and clears it in StopScanning. Outside that mode,
 * ResetDeviceSleepTimeout briefly sets the flag to restart the sleep countdown.
 * MockFileScannerManager reports itself as connected, has empty connect and disconnect methods,
 * and reports camera capability but no continuous scanning.
 */
using Android.App;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner
{
    public abstract class BaseAndroidScannerManager : ScannerBase
    {
        protected readonly Activity _activity;
        protected readonly IScannerUserNotification scannerUserNotification;

        public BaseAndroidScannerManager(ILogger logger, Activity activity, IScannerUserNotification scannerUserNotification) : base(logger)
        {
            _activity = activity;
            this.scannerUserNotification = scannerUserNotification;
        }

        protected override void Vibrate(int durationMs)
        {
            this.scannerUserNotification.Vibrate(durationMs);
        }

        public override void StartScanning(ScannerMode scannerMode = ScannerMode.OneAttempt)
        {
            if (scannerMode == ScannerMode.ContinuousUntilCancel)
            {
                // The flag is set before base.StartScanning runs, and stays on until StopScanning
                // clears it for the same mode.
                _activity.Window.SetFlags(Android.Views.WindowManagerFlags.KeepScreenOn, Android.Views.WindowManagerFlags.KeepScreenOn);
            }

            base.StartScanning(scannerMode);
        }

        public override void StopScanning()
        {
            // ScannerMode is read before base.StopScanning is called, so the flag is cleared only
            // when continuous mode had set it.
            if (this.ScannerMode == ScannerMode.ContinuousUntilCancel)
            {
                _activity.Window.ClearFlags(Android.Views.WindowManagerFlags.KeepScreenOn);
            }

            base.StopScanning();
        }

        public override ScannerDescriptor GetDescriptor() => null;

        public void ResetDeviceSleepTimeout()
        {
            // In continuous mode the flag is already held, and pulsing it would clear it one
            // second later and let the screen sleep mid-scan.
            if (this.ScannerMode == ScannerMode.ContinuousUntilCancel)
            {
                return;
            }

            // First enable the KeepScreenOn flag
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                _activity.Window.SetFlags(
                    Android.Views.WindowManagerFlags.KeepScreenOn,
                    Android.Views.WindowManagerFlags.KeepScreenOn);
            });

            // Then disable it after a short delay
            Task.Delay(1000).ContinueWith(task =>
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                {
                    // This is checked again because a continuous scan may have started during the
                    // one-second delay, and clearing the flag then would remove that scan's
                    // keep-awake.
                    if (this.ScannerMode != ScannerMode.ContinuousUntilCancel)
                    {
                        _activity.Window.ClearFlags(
                            Android.Views.WindowManagerFlags.KeepScreenOn);
                    }
                });
            });
        }

    }

    public class MockFileScannerManager : BaseAndroidScannerManager
    {
        /// <summary>
        /// Connect and Disconnect do nothing, so this status changes only when a caller sets it.
        /// </summary>
        public override ScannerConnectionStatus ConnectionStatus { get; set; } = ScannerConnectionStatus.Connected;

        public MockFileScannerManager(ILogger<MockFileScannerManager> logger, Activity activity, IScannerUserNotification scannerUserNotification) : base(logger, activity, scannerUserNotification)
        {
        }

        public override void Connect()
        {
        }

        public override void Disconnect()
        {
        }

        public override ScannerType GetScannerType()
        {
            return ScannerType.MockFile;
        }

        public override bool HasCameraCapability() => true;
        public override bool HasScanContinuoslyCapability() => false;

        public override void StartScanning(ScannerMode scannerMode = ScannerMode.OneAttempt)
        {
            base.StartScanning(scannerMode);
        }


        public override int AntennaPower => 0;
    }
}
