/*
 * Runs camera scanning through a scanner page. StartScanning subscribes to a MessagingCenter
 * message from CameraScannerPage, then pushes the camera view model. The subscription gives the
 * page a callback that takes a ViewGroup layout, initialises MXDevice with the stored licence,
 * attaches the result and connection handlers and connects. On a successful connection the status
 * becomes Connected, the device beep is turned off, the stored symbology switches are reapplied
 * and scanning starts; a failure raises an Error event carrying the message. Each batch with a
 * good read is forwarded to the base handler, and then the page is popped.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Evribex.Cognex.MXDevice;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Views;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner.Manatee
{
    public class ManateeWorksScannerManager : BaseCognexScannerManager
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Code25 has no entry, so SetSymbologyEnabled ignores it and it is never enabled here.
        /// Every entry starts as null, which UpdateSymbologySettings applies as disabled.
        /// </summary>
        private readonly Dictionary<CodeType, bool?> _symbologySettings;
        private string _sdkLicence;

        protected override Dictionary<CodeType, bool?> SymbologySettings => _symbologySettings;

        public ManateeWorksScannerManager(
            ILogger logger,
            Activity activity,
            INavigationService navigationService,
            IScannerUserNotification scannerUserNotification) : base(
            logger,
            activity,
            scannerUserNotification)
        {
            _navigationService = navigationService;
            _symbologySettings = new Dictionary<CodeType, bool?>
            {
                {CodeType.CodeHidden, null},
                {CodeType.Matrix, null},
                {CodeType.Dot, null},
                {CodeType.QR, null},
                {CodeType.UPCEAN, null}
            };
        }

        internal override async void OnDeviceScanResults(
            IReaderDevice m, List<MXDeviceReadResult> results, bool finished)
        {
            // A batch with no good read is dropped whole and the page stays open. A batch with at
            // least one good read also forwards its bad reads to the base handler.
            if (results is null || !results.Any(r => r.IsGoodRead))
            {
                return;
            }

            base.OnDeviceScanResults(m, results, finished);

            // The page is popped only after the events for the batch have been raised.
            await _navigationService.Pop();
        }

        public override ScannerType GetScannerType()
        {
            return ScannerType.Camera;
        }

        /// <summary>
        /// Empty on purpose: the device connects inside the scanning callback, once the page
        /// supplies a preview layout.
        /// </summary>
        public override void Connect()
        {

        }

        public override void Disconnect()
        {
            // Handlers are detached only while Connected; this matches the attach step in the
            // callback, which is skipped while already Connected.
            if (ConnectionStatus == ScannerConnectionStatus.Connected)
            {
                MXDevice.MXDeviceInstance.OnResults -= OnDeviceScanResults;
                MXDevice.MXDeviceInstance.OnConnected -= OnDeviceConnected;
            }

            base.Disconnect();

            ConnectionStatus = ScannerConnectionStatus.Disconnected;
        }

        public override void Release()
        {
            MXDevice.MXDeviceInstance.Release();
        }

        public override Xamarin.Forms.View GetCodeScanConfigView()
        {
            return null;
        }

        public override async void StartScanning(
            ScannerMode scannerMode = ScannerMode.Continuous)
        {
            base.StartScanning(scannerMode);

            // The subscription is made before the push below, so it already exists while the page
            // is being shown.
            MessagingCenter.Subscribe<CameraScannerPage>(this, "SetupStartScanningCallback", sender =>
            {
                sender.StartScanningCallback = layout =>
                {
                    //cannot initialize device if layout is null
                    if (layout is null || !(layout is ViewGroup))
                    {
                        Logger.LogError("ManateeWorksManager:StartScanningCallback layout " +
                            "is NULL cannot initialize the device");
                        return;
                    }

                    MXDevice.MXDeviceInstance.InitDevice(new MXDeviceInitSettings
                    {
                        DeviceType = MXDeviceType.CameraDevice,
                        AutobatteryOptimization = false,
                        DeviceActivity = _activity,
                        SDKLicense = _sdkLicence,
                        DevicePreviewViewGroup = layout as ViewGroup
                    });

                    // While already Connected, attaching is skipped so a repeated callback does
                    // not add the handlers twice.
                    if (ConnectionStatus != ScannerConnectionStatus.Connected)
                    {
                        MXDevice.MXDeviceInstance.OnResults += OnDeviceScanResults;
                        MXDevice.MXDeviceInstance.OnConnected += OnDeviceConnected;
                    }

                    MXDevice.MXDeviceInstance.Connect();
                };
            });

            await _navigationService.Push<CameraScannerViewModel>();
        }

        public override void StopScanning()
        {
            base.StopScanning();

            // The device is released and the subscription removed, so the next StartScanning
            // starts from a fresh subscription.
            MXDevice.MXDeviceInstance.Release();

            MessagingCenter.Unsubscribe<CameraScannerPage>(this, "SetupStartScanningCallback");
        }

        private void OnDeviceConnected(
            IReaderDevice m,
            bool result,
            string errorMessage)
        {
            // On failure the status is reset and the device's message is passed on as an Error
            // event; scanning is not started.
            if (!result)
            {
                ConnectionStatus = ScannerConnectionStatus.Disconnected;

                OnEvent?.Invoke(
                    new ScannerEvent(
                        ScannerEventType.Error, new Dictionary<string, string>
                        { { "Error", errorMessage } }));

                return;
            }

            ConnectionStatus = ScannerConnectionStatus.Connected;

            MXDevice.MXDeviceInstance.SetAutomaticBeep(false);
            MXDevice.MXDeviceInstance.SetCameraCustomOverlay(true);

            // Switch choices made while disconnected reach the device here, after a successful
            // connection and before scanning starts.
            UpdateSymbologySettings();

            MXDevice.MXDeviceInstance.StartScanning();
        }

        private void OnDeviceDisconnect(
            IReaderDevice m,
            System.EventArgs e)
        {
            Logger.LogDebug("ManateeWorksManager:OnDeviceDisconnect Disconnected");
        }

        /// <summary>
        /// Only stores the key for the next InitDevice call; the return value is always 0.
        /// </summary>
        public int RegisterSDK(string sdkKey)
        {
            _sdkLicence = sdkKey;

            return 0;
        }

        public override bool HasCameraCapability()
        {
            return true;
        }

        public override bool HasScanContinuoslyCapability()
        {
            return false;
        }

        /// <summary>
        /// A camera has no antenna, so 0 replaces the device value read by the base class.
        /// </summary>
        public override int AntennaPower => 0;

        private void UpdateSymbologySettings()
        {
            foreach (var symbologyKey in _symbologyKeys)
            {
                if (!SymbologySettings.ContainsKey(symbologyKey))
                {
                    continue;
                }

                // true or default value of false
                SetSymbologyEnabled(symbologyKey, SymbologySettings[symbologyKey] ?? false);
            }
        }
    }
}
