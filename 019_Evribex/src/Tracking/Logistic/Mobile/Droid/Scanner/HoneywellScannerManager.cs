/*
 * Connects the app's Android scanner manager to a HoneywellDevice and turns device callbacks into
 * app scan events. The constructor creates and initializes the device. Connect subscribes to the
 * device events, connects and then replays the stored symbology choices, and Disconnect removes
 * those subscriptions. Scan results are filtered, wrapped as CodeScanCompletedEventArgs and raised
 * on the main thread. Shared state is ConnectionStatus, the symbologyTypes map and the
 * softTriggerRunning flag, which guards the software trigger calls.
 */
using Android.App;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Honeywell.AIDC.CrossPlatform;
using Evribex.Library.Mobile.Scanner.Honeywell.Droid;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner
{
    public class HoneywellScannerManager : BaseAndroidScannerManager, IDisposable
    {
        private readonly HoneywellDevice honeywellInstance;
        /// <summary>
        /// Holds the last requested on/off state per code type. It is written even when the device
        /// call fails, replayed after each Connect and cleared by Dispose.
        /// </summary>
        private readonly Dictionary<CodeType, bool> symbologyTypes = new Dictionary<CodeType, bool>();
        private readonly ScannerType scannerType;
        /// <summary>
        /// Makes StartScanning and StopScanning send a trigger command only when the state changes,
        /// so a second StartScanning does not trigger again.
        /// </summary>
        private bool softTriggerRunning;

        public HoneywellScannerManager(ILogger logger, Activity activity,
            IScannerUserNotification scannerUserNotification, ScannerType scannerType) : base(logger, activity,
            scannerUserNotification)
        {
            this.honeywellInstance = new HoneywellDevice();
            // The device is initialized once, here, before any Connect can run.
            this.honeywellInstance.InitDevice();
            this.scannerType = scannerType;
            this.honeywellInstance.ScannerType = scannerType;
        }

        public override ScannerConnectionStatus ConnectionStatus { get; set; }

        public override int AntennaPower => this.honeywellInstance.AntennaPower;

        public override ScannerType GetScannerType()
        {
            return this.scannerType;
        }

        public override int? GetContinuousScanTimeout()
        {
            return this.honeywellInstance.GetContinuousScanTimeout();
        }

        /// <summary>
        /// Because this is async void, callers cannot await it: it returns at the first await while
        /// the status is still Connecting. Each call adds the three handlers again, and Disconnect
        /// removes one subscription of each.
        /// </summary>
        public override async void Connect()
        {
            // The status stays Connecting until OnDeviceConnected sets Connected, or Disconnect
            // sets Disconnected on failure.
            this.ConnectionStatus = ScannerConnectionStatus.Connecting;
            this.Logger.LogDebug("HoneywellScannerManager:Connect Connecting...");

            if (honeywellInstance is not null)
            {
                honeywellInstance.OnConnected += this.OnDeviceConnected;
                honeywellInstance.OnResults += this.OnDeviceScanResults;
                honeywellInstance.OnError += this.OnError;

                await honeywellInstance.Connect();

                // This runs once the device connect task completes, so the stored symbologies are
                // sent to the device.
                await this.UpdateSymbologySettings();
            }
        }

        public override void Disconnect()
        {
            // When already Disconnected, the device is left alone, but the status is still set to
            // Disconnected at the end.
            if (this.ConnectionStatus != ScannerConnectionStatus.Disconnected)
            {
                if (this.honeywellInstance is not null)
                {
                    this.honeywellInstance.OnConnected -= this.OnDeviceConnected;
                    this.honeywellInstance.OnResults -= this.OnDeviceScanResults;
                    this.honeywellInstance.OnError -= this.OnError;

                    Logger.LogDebug(this.GetType().Name + ":Disconnect Removed device handlers");
                    
                    // This task is not awaited, so Disconnect returns before the device finishes
                    // disconnecting.
                    this.honeywellInstance.Disconnect();
                }
            }

            this.ConnectionStatus = ScannerConnectionStatus.Disconnected;
        }

        internal void OnDeviceConnected(IScannerDevice m, bool result, string errorMessage)
        {
            if (!result)
            {
                // The status is still Connecting here, so Disconnect unsubscribes the handlers and
                // sets Disconnected before the Error event reports the message under the key
                // "Error".
                this.Disconnect();
                this.OnEvent?.Invoke(new ScannerEvent(ScannerEventType.Error, new Dictionary<string, string>
                {
                    { "Error", errorMessage }
                }));
                return;
            }

            this.ConnectionStatus = ScannerConnectionStatus.Connected;
            this.Logger.LogInformation(this.GetType().Name +
                                       ":OnDeviceConnected Connection to the device completed");
        }

        internal void OnDeviceScanResults(IScannerDevice device, List<ReadResult> results, bool finished)
        {
            // The sleep timeout is reset once per batch, even when the batch holds no usable
            // codes.
            this.ResetDeviceSleepTimeout();

            foreach (var result in results)
            {
                // Null or empty codes produce no event. A bad read still produces one, with status
                // Error and the text "BAD READ".
                if (!string.IsNullOrEmpty(result.ScannedCode))
                {
                    var status = result.IsGoodRead ? "GOOD READ" : "BAD READ";

                    var eventArgs = new CodeScanCompletedEventArgs
                    {
                        Code = result.ScannedCode,
                        Status = result.IsGoodRead
                            ? CodeScanCompletedStatus.Ok
                            : CodeScanCompletedStatus.Error,
                        TypeData = result.Symbology.ToUpper(),
                        Error = status,
                        IsFinished = finished
                    };

                    var handlerScanEvents = true;
                    // With 1D symbols turned off, only the listed 2D names pass. For example, a
                    // symbology of "Code128" becomes "CODE128" and is dropped, while "qr" becomes
                    // "QR" and is raised.
                    if (!this.Enable1DSymbols)
                    {
                        var typeData = eventArgs.TypeData;
                        if (!typeData.Equals("DATAMATRIX") &&
                            !typeData.Equals("DOTCODE") &&
                            !typeData.Equals("DATA MATRIX") &&
                            !typeData.Equals("DOT CODE") &&
                            !typeData.Equals("QR"))
                        {
                            handlerScanEvents = false;
                        }
                    }

                    if (handlerScanEvents)
                    {
                        // eventArgs is declared inside the loop, so each queued main-thread
                        // callback raises its own result.
                        Device.BeginInvokeOnMainThread(() => this.OnScanEvent?.Invoke(this, eventArgs));
                    }
                }
            }
        }

        internal void OnError(IScannerDevice device, string errorMessage, bool notifyUser)
        {
            // User-facing errors are logged as warnings and shown in a message box; all others are
            // only logged as errors.
            if (notifyUser)
            {
                this.Logger.LogWarning(this.GetType().Name + ": warning: " + errorMessage);
                this.scannerUserNotification.MessageBoxDeviceInitializationError(errorMessage);
            }
            else
            {
                this.Logger.LogError(this.GetType().Name + ": error: " + errorMessage);
            }
        }

        public override async void StartScanning(ScannerMode scannerMode = ScannerMode.SoftTrigger)
        {
            base.StartScanning(scannerMode);
            this.ScannerMode = scannerMode;

            // The trigger is pressed only on the first start; softTriggerRunning is set after the
            // await finishes.
            if (!this.softTriggerRunning)
            {
                await this.honeywellInstance.barcodeReader.SoftwareTriggerAsync(true);
            }

            this.softTriggerRunning = true;
        }

        public override async void StopScanning()
        {
            base.StopScanning();

            // The trigger is released only if a start pressed it, so StopScanning without a prior
            // start sends nothing to the device.
            if (this.softTriggerRunning)
            {
                await this.honeywellInstance.barcodeReader.SoftwareTriggerAsync(false);
            }

            this.softTriggerRunning = false;
        }

        public void Dispose()
        {
            if (this.honeywellInstance != null)
            {
                // Clearing the map means nothing is replayed if Connect runs later. The device is
                // disconnected and released directly, without changing ConnectionStatus.
                this.symbologyTypes.Clear();
                this.honeywellInstance.Disconnect();
                this.honeywellInstance.Release();
            }
        }

        public override bool HasCameraCapability()
        {
            return false;
        }

        public override bool HasScanContinuoslyCapability()
        {
            // Of all the scanner types, only the CT45 reports continuous-scan support.
            return this.scannerType == ScannerType.HoneywellCT45;
        }

        public override void Release()
        {
            if (this.honeywellInstance != null)
            {
                this.honeywellInstance.Release();
            }
        }

        public override void SetAllSymbologiesEnabled(bool enabled)
        {
        }

        public override async void SetSymbologyEnabled(CodeType symbology, bool enabled)
        {
            // The choice is stored before the device call, so it survives a failing call and is
            // reapplied on the next Connect. Failures are logged as warnings and not rethrown.
            this.symbologyTypes[symbology] = enabled;
            try
            {
                await this.honeywellInstance.SetSymbologyTypeEnabled(symbology, enabled);
            }
            catch (Exception e)
            {
                this.Logger.LogWarning(e, "HoneywellScannerManager:SetSymbology");
            }
        }

        private async Task UpdateSymbologySettings()
        {
            // Order matters: everything is disabled first, so only entries in symbologyTypes end
            // up enabled. Each entry is sent with its stored on/off value.
            await this.honeywellInstance.DisableAllSymbologies();
            await this.honeywellInstance.SetSpecificSymbologyProperties();
            await this.honeywellInstance.SetSymbologiesTypeEnabled(this.symbologyTypes, true);
        }
    }
}
