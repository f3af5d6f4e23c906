/*
 * Wraps a Urovo DT50 device behind the app's Android scanner-manager base class and turns its
 * callbacks into the base class's scan and error events. The constructor creates and initializes
 * the device. Connect subscribes three device handlers and starts the connection. When the
 * connection succeeds, OnDeviceConnected turns off the automatic beep and re-applies the symbology
 * flags cached in symbologyTypes. Each batch of scan results becomes CodeScanCompletedEventArgs
 * raised through OnScanEvent, with 1D codes filtered out when Enable1DSymbols is false. Disconnect
 * removes the handlers, and Dispose tears the device down.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.XamarinScannerLibrary.Helpers;
using Evribex.XamarinScannerLibrary.Interfaces;
using Evribex.XamarinScannerLibrary.Objects;
using Evribex.XamarinScannerLibrary.Urovo;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
using static Evribex.XamarinScannerLibrary.Helpers.Constants;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner
{
    public class UrovoScannerManager : BaseAndroidScannerManager, IDisposable
    {
        private readonly UrovoDT50Device urovoInstance;
        /// <summary>
        /// Last requested enable flag per device symbology string, written by SetSymbologyEnabled
        /// and replayed by UpdateSymbologySettings after each successful connection.
        /// </summary>
        private readonly Dictionary<string, bool> symbologyTypes = new Dictionary<string, bool>();

        public UrovoScannerManager(ILogger logger, Activity activity, IScannerUserNotification scannerUserNotification)
             : base(logger, activity, scannerUserNotification)
        {
            urovoInstance = new UrovoDT50Device();
            // The device is initialized here, so Connect only has to wire handlers and start the
            // connection.
            urovoInstance.InitDevice(new InitScannerSettings(ScannerTypes.Urovo_DT50));
        }

        public override ScannerConnectionStatus ConnectionStatus { get; set; }

        public override int AntennaPower => urovoInstance.AntennaPower;

        public override void Connect()
        {
            // The status stays PairingInProgress until OnDeviceConnected moves it to OnlyPaired,
            // or a failed connection resets it to NoDevice through Disconnect.
            ConnectionStatus = ScannerConnectionStatus.PairingInProgress;
            Logger.LogDebug("UrovoScannerManager:Connect Connecting...");
            if (urovoInstance != null)
            {
                // Disconnect removes these same three handlers.
                urovoInstance.OnConnected += OnDeviceConnected;
                urovoInstance.OnResults += OnDeviceScanResults;
                urovoInstance.OnError += OnError;
                urovoInstance.Connect();
            }
        }

        public override void Disconnect()
        {
            // Device teardown runs only when a device is known, so a second call just leaves the
            // status at NoDevice.
            if (ConnectionStatus != ScannerConnectionStatus.NoDevice)
            {
                if (urovoInstance != null)
                {
                    urovoInstance.OnConnected -= OnDeviceConnected;
                    urovoInstance.OnResults -= OnDeviceScanResults;
                    urovoInstance.OnError -= OnError;

                    Logger.LogDebug(GetType().Name + ":Disconnect Removed device handlers");

                    urovoInstance.Disconnect();
                }
            }
            ConnectionStatus = ScannerConnectionStatus.NoDevice;
        }

        public override View GetCodeScanConfigView()
        {
            return null;
        }

        public override ScannerType GetScannerType()
        {
            return ScannerType.Urovo;
        }

        public override bool HasScanContinuoslyCapability()
        {
            return false;
        }

        public override int? GetContinuousScanTimeout()
        {
            return 30000;
        }

        public override bool HasCameraCapability()
        {
            return false;
        }

        public override void Release()
        {
            if (urovoInstance != null)
            {
                urovoInstance.Release();
            }
        }

        public override void SetAllSymbologiesEnabled(bool enabled)
        {
            // Only disabling is passed to the device, so a call with true changes nothing.
            if (!enabled)
            {
                urovoInstance.DisableAllSymbologies();
            }
        }

        public override void SetSymbologyEnabled(CodeType symbology, bool enabled)
        {
            // CodeType values with no mapping come back as an empty string and are neither cached
            // nor sent to the device.
            var symbologyType = ToSymbologyType(symbology);
            if (!string.IsNullOrEmpty(symbologyType))
            {
                if (!symbologyTypes.ContainsKey(symbologyType))
                {
                    symbologyTypes.Add(symbologyType, enabled);
                }
                else
                {
                    symbologyTypes[symbologyType] = enabled;
                }
                // The flag is sent to the device now and also cached, so it is applied again after
                // the next connection.
                urovoInstance.SetSymbologyTypeEnabled(symbologyType, enabled);
            }
        }

        /// <summary>
        /// Maps eight CodeType values to device symbology strings. Any other value yields an empty
        /// string, which callers treat as unsupported.
        /// </summary>
        private string ToSymbologyType(CodeType symbology)
        {
            switch (symbology)
            {
                case CodeType.OCR: return SymbologyType.OCR;
                case CodeType.Code_128: return SymbologyType.C128;
                case CodeType.DataMatrix: return SymbologyType.DATAMATRIX;
                case CodeType.DotCode: return SymbologyType.DOTCODE;
                case CodeType.EAN_13: return SymbologyType.EAN13;
                case CodeType.Interleaved_2_of_5: return SymbologyType.I2O25;
                case CodeType.QRCode: return SymbologyType.QR;
                case CodeType.UPC_EAN: return SymbologyType.UPC_EAN;
                default:
                    return string.Empty;
            }
        }

        internal void OnDeviceConnected(IScannerDevice m, bool result, String errorMessage)
        {

            if (!result)
            {
                // The status is still PairingInProgress here, so Disconnect unsubscribes the
                // handlers and sets NoDevice before the error event carries the message under the
                // "Error" key.
                Disconnect();
                OnEvent?.Invoke(new ScannerEvent(ScannerEventType.Error, new Dictionary<string, string>() { { "Error", errorMessage } }));
                return;
            }

            ConnectionStatus = ScannerConnectionStatus.OnlyPaired;
            urovoInstance.SetAutomaticBeepEnabled(false);
            // Disabling all symbologies and then replaying the cache rebuilds the device settings
            // from what callers asked for.
            UpdateSymbologySettings();

            Logger.LogInformation(GetType().Name + ":OnDeviceConnected Connection to the device completed");
        }


        internal void OnDeviceScanResults(IScannerDevice device, List<ReadResult> results, bool finished)
        {
            // The sleep timeout is reset for every batch, even one whose entries are all empty.
            ResetDeviceSleepTimeout();
            foreach (var result in results)
            {
                if (!string.IsNullOrEmpty(result.ScannedCode))
                {
                    var error = result.IsGoodRead ? "GOOD READ" : "BAD READ";

                    var codeScanCompletedEventArgs = new CodeScanCompletedEventArgs
                    {
                        Code = result.ScannedCode,
                        Status = result.IsGoodRead ? CodeScanCompletedStatus.Ok : CodeScanCompletedStatus.Error,
                        TypeData = result.Symbology?.ToUpper() ?? "UNKNOWN",
                        Error = error,
                        IsFinished = finished
                    };

                    // With Enable1DSymbols false, only DataMatrix, DotCode (spelled with or
                    // without a space) and QR pass. For example, TypeData "C128" makes skipEvent
                    // true and no event is raised. A null symbology becomes "UNKNOWN" and is
                    // skipped as well.
                    bool skipEvent = !Enable1DSymbols
                        && codeScanCompletedEventArgs.TypeData != "DATAMATRIX"
                        && codeScanCompletedEventArgs.TypeData != "DOTCODE"
                        && codeScanCompletedEventArgs.TypeData != "DATA MATRIX"
                        && codeScanCompletedEventArgs.TypeData != "DOT CODE"
                        && codeScanCompletedEventArgs.TypeData != "QR";

                    if (!skipEvent)
                    {
                        OnScanEvent?.Invoke(this, codeScanCompletedEventArgs);
                    }
                }
            }
        }

        private void UpdateSymbologySettings()
        {
            SetAllSymbologiesEnabled(false); //First disable all the symbologies because some of them can have conflicts with each other

            // Each cached entry is re-applied in dictionary order, after the disable-all call
            // above.
            foreach (var symbologyType in symbologyTypes)
            {
                urovoInstance.SetSymbologyTypeEnabled(symbologyType.Key, symbologyType.Value);
            }
        }

        internal void OnError(IScannerDevice device, String errorMessage)
        {
            // Device errors are only logged. No event is raised and ConnectionStatus is left as it
            // is.
            Logger.LogError(GetType().Name + ":OnTriggerError error: " + errorMessage);
        }

        public void Dispose()
        {
            if (urovoInstance != null)
            {
                Logger.LogDebug("Disposing the UrovoScannerManager");
                // Clearing the cache means a later connection on this device would have no stored
                // flags to replay; the device is then disconnected, released and disposed in that
                // order.
                symbologyTypes.Clear();
                urovoInstance.Disconnect();
                urovoInstance.Release();
                urovoInstance.Dispose();
            }
        }
    }
}
