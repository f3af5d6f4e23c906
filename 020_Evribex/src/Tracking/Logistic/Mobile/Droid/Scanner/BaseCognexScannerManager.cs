/*
 * Connects the MXDevice singleton to the scanner-manager contract: Connect and Disconnect update
 * ConnectionStatus around the device's own calls. Symbology switches are stored in the
 * subclass-supplied SymbologySettings and then sent to the device under its own symbology names.
 * Device read results are turned into scan events. SetAllSymbologiesEnabled clears every device
 * symbology first, then reapplies only the codes that appear in both _symbologyKeys and
 * SymbologySettings. While Enable1DSymbols is off, a filter lets only 2D types reach OnScanEvent.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Evribex.Cognex.MXDevice;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner
{
    public abstract class BaseCognexScannerManager : BaseAndroidScannerManager
    {
        /// <summary>
        /// Fixed order in which symbologies are applied; a key here is used only if the subclass's
        /// SymbologySettings also contains it.
        /// </summary>
        protected static readonly List<CodeType> _symbologyKeys = new List<CodeType>
        {
            CodeType.CodeHidden, CodeType.Matrix, CodeType.Dot, CodeType.Code25, CodeType.QR, CodeType.UPCEAN
        };
        /// <summary>
        /// Subclass-owned map of supported codes to their chosen state; SetSymbologyEnabled writes
        /// into it, so it must be mutable, and codes missing from it are ignored.
        /// </summary>
        protected abstract Dictionary<CodeType, bool?> SymbologySettings { get; }

        public override ScannerConnectionStatus ConnectionStatus { get; set; }

        protected BaseCognexScannerManager(
            ILogger logger,
            Activity activity,
            IScannerUserNotification scannerUserNotification) : base(
            logger,
            activity,
            scannerUserNotification)
        { }

        public override void Connect()
        {
            Logger.LogDebug($"{GetType().Name}:Connect -> MXDevice.MXDeviceInstance.Connect");

            // The device's connect outcome is not observed here, so something else must move the
            // status from Connecting to Connected.
            ConnectionStatus = ScannerConnectionStatus.Connecting;

            MXDevice.MXDeviceInstance.Connect();
        }

        public override void Disconnect()
        {
            Logger.LogDebug($"{GetType().Name}:Disconnect -> MXDevice.MXDeviceInstance.Disconnect");

            MXDevice.MXDeviceInstance.Disconnect();

            ConnectionStatus = ScannerConnectionStatus.Disconnected;
        }

        public override void StopScanning()
        {
            Logger.LogDebug($"{GetType().Name}:StopScanning : Stop scanning...");

            // The device stop is skipped when idle, but the base stop still runs in every case.
            if (IsScanning)
            {
                MXDevice.MXDeviceInstance.StopScanning();
            }

            base.StopScanning();
        }

        public override void SetSymbologyEnabled(CodeType symbology, bool enabled)
        {
            // An unsupported code returns before anything changes, so neither the stored state nor
            // the device is touched.
            if (!SymbologySettings.Keys.Contains(symbology))
            {
                return;
            }

            // The value is stored before mapping, so a later reapply sees it even when no device
            // name matches below.
            SymbologySettings[symbology] = enabled;

            // If no case matches, type stays empty and only the stored setting changes; no device
            // call is made.
            var type = string.Empty;

            switch (symbology)
            {
                case CodeType.CodeHidden:
                    type = SymbologyType.C128;
                    break;

                case CodeType.Matrix:
                    type = SymbologyType.DATAMATRIX;
                    break;

                case CodeType.Dot:
                    type = SymbologyType.DOTCODE;
                    break;

                case CodeType.Code25:
                    type = SymbologyType.I2O25;
                    break;

                case CodeType.QR:
                    type = SymbologyType.QR;
                    break;

                case CodeType.UPCEAN:
                    type = SymbologyType.UPC_EAN;
                    break;
            }

            if (!string.IsNullOrEmpty(type))
            {
                Logger.LogDebug(
                    $"{GetType().Name}" +
                    $":SetSymbologyEnabled Set symbol {symbology} to '{enabled}'");

                MXDevice.MXDeviceInstance.SetSymbologyTypeEnabled(type, enabled);
            }
        }

        public override void SetAllSymbologiesEnabled(bool enabled)
        {
            // Clearing first keeps codes missing from SymbologySettings disabled on the device
            // whatever enabled is, for example Code25 when a subclass omits it.
            MXDevice.MXDeviceInstance.DisableAllSymbologies();

            foreach (var symbologyKey in _symbologyKeys)
            {
                if (SymbologySettings.ContainsKey(symbologyKey))
                {
                    SetSymbologyEnabled(symbologyKey, enabled);
                }
            }
        }

        internal virtual void OnDeviceScanResults(
            IReaderDevice m,
            List<MXDeviceReadResult> results,
            bool finished)
        {
            // The timeout is reset for every batch, even one whose codes are all empty.
            ResetDeviceSleepTimeout();

            foreach (var r in results)
            {
                if (string.IsNullOrEmpty(r.ScannedCode))
                {
                    continue;
                }

                var error = r.IsGoodRead ? "GOOD READ" : "BAD READ";

                // A bad read still produces an event, with Status Unknown and Error "BAD READ".
                // The symbology is upper-cased so the type checks below work for any letter case.
                var scanResult = new CodeScanCompletedEventArgs
                {
                    Code = r.ScannedCode,
                    Status = r.IsGoodRead ?
                        CodeScanCompletedStatus.Success : CodeScanCompletedStatus.Unknown,
                    TypeData = r.Symbology.ToUpper(),
                    Error = error,
                    IsFinished = finished
                };

                bool enableEvent = true;

                // 1D symbols only works with enabled switch on, therefore, skip event if they are disabled
                if(!Enable1DSymbols)
                {
                    // Example: with Enable1DSymbols false, a result reported as "qr" becomes "QR"
                    // and is passed on, while any type not listed falls to default and no event is
                    // raised.
                    switch(scanResult.TypeData)
                    {
                        case "DATAMATRIX":
                        case "DOTCODE":
                        case "DATA MATRIX":
                        case "DOT CODE":
                        case "QR":
                            break;

                        default:
                            enableEvent = false;
                            break;
                    }
                }

                if(enableEvent)
                {
                    OnScanEvent?.Invoke(this, scanResult);
                }
            }
        }

        public override ScannerDescriptor GetDescriptor()
        {
            // Each field carries its own label text, so callers can show the values as they are.
            return new ScannerDescriptor
            {
                Model = $"Model: {MXDevice.MXDeviceInstance.DeviceType}",
                Firmware = $"Firmware: {MXDevice.MXDeviceInstance.FirmwareVersion}",
                SerialNumber = $"SerialNumber: {MXDevice.MXDeviceInstance.SerialNumber}",
                SDKVersion = $"SDK Version: {MXDevice.MXDeviceInstance.SDKVersion}",
            };
        }

        public override int AntennaPower
        {
            get => MXDevice.MXDeviceInstance.AntennaPower;
        }
    }
}
