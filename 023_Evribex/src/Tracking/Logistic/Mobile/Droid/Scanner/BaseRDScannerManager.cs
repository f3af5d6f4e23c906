/*
 * Wraps the scanner reached through MXDevice.MXDeviceInstance behind the BaseAndroidScannerManager
 * contract, so that connect, disconnect, stop and symbology calls all go to that one shared device
 * instance. Each subclass supplies SymbologySettings, whose keys decide which symbologies this
 * class will switch. SetSymbologyEnabled maps a CodeType to an MXDevice symbology name, and
 * SetAllSymbologiesEnabled clears the device and then replays that mapping for each known key.
 * Read results come in through OnDeviceScanResults, which turns each non-empty code into a
 * CodeScanCompletedEventArgs and raises OnScanEvent.
 */
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Evribex.Zebra.MXDevice;
using Microsoft.Extensions.Logging;
using Evribex.Tracking.Logistic.Mobile;

namespace Evribex.Tracking.Logistic.Mobile.Droid.Scanner
{
    public abstract class BaseRDScannerManager : BaseAndroidScannerManager
    {
        /// <summary>
        /// Connect sets Connecting, and this class never sets Connected itself; reaching Connected
        /// is left to callers of the ConnectionStatus setter.
        /// </summary>
        private ScannerConnectionStatus _connectionStatus = ScannerConnectionStatus.Disconnected;

        /// <summary>
        /// These are the six symbologies that SetAllSymbologiesEnabled walks through; each one has
        /// a matching case in SetSymbologyEnabled.
        /// </summary>
        protected static readonly List<CodeType> _symbologyKeys = new List<CodeType>
        {
            CodeType.CODE128,
            CodeType.DataMatrix,
            CodeType.DotCode,
            CodeType.ITF,
            CodeType.QRCODE,
            CodeType.UPC
        };

        public override ScannerConnectionStatus ConnectionStatus
        {
            get => _connectionStatus;
            set => _connectionStatus = value;
        }

        protected BaseRDScannerManager(ILogger logger, Activity activity, IScannerUserNotification scannerUserNotification) : base(logger, activity, scannerUserNotification)
        {
        }

        /// <summary>
        /// The status changes before the device call, so it reads Connecting while MXDevice
        /// connects.
        /// </summary>
        public override void Connect()
        {
            Logger.LogDebug($"{GetType().Name}:Connect -> MXDevice.MXDeviceInstance.Connect");
            _connectionStatus = ScannerConnectionStatus.Connecting;
            MXDevice.MXDeviceInstance.Connect();
        }

        /// <summary>
        /// Here the device is disconnected first and only then is the status set to Disconnected.
        /// </summary>
        public override void Disconnect()
        {
            Logger.LogDebug($"{GetType().Name}:Disconnect -> MXDevice.MXDeviceInstance.Disconnect");
            MXDevice.MXDeviceInstance.Disconnect();
            _connectionStatus = ScannerConnectionStatus.Disconnected;
        }

        public override void StopScanning()
        {
            Logger.LogDebug($"{GetType().Name}:StopScanning : Stop scanning...");
            // The device stop is sent only while IsScanning is true; base.StopScanning runs in
            // both cases.
            if (IsScanning)
            {
                MXDevice.MXDeviceInstance.StopScanning();
            }
            base.StopScanning();
        }

        public override void SetSymbologyEnabled(CodeType symbology, bool enabled)
        {
            // A symbology that is not a key of SymbologySettings is ignored: nothing is stored and
            // nothing is sent to the device.
            if (!SymbologySettings.Keys.Contains(symbology))
            {
                return;
            }
            // The value is stored before the mapping, so a key with no device name still records
            // the caller's choice.
            SymbologySettings[symbology] = enabled;

            // An empty string means no MXDevice name was found, and the device call below is then
            // skipped.
            var symbologyType = string.Empty;

            switch (symbology)
            {
                case CodeType.CODE128:
                    symbologyType = SymbologyType.C128;
                    break;
                case CodeType.DataMatrix:
                    symbologyType = SymbologyType.DATAMATRIX;
                    break;
                case CodeType.DotCode:
                    symbologyType = SymbologyType.DOTCODE;
                    break;
                case CodeType.ITF:
                    // CodeType.ITF is sent as "I2O5" through SymbologyType.I2O25.
                    symbologyType = SymbologyType.I2O25;
                    break;
                case CodeType.QRCODE:
                    symbologyType = SymbologyType.QR;
                    break;
                case CodeType.UPC:
                    symbologyType = SymbologyType.UPC_EAN;
                    break;
                default:
                    break;
            }

            if (!string.IsNullOrEmpty(symbologyType))
            {
                Logger.LogDebug($"{GetType().Name}:SetSymbologyEnabled Set symbol {symbology} to '{enabled}'");
                MXDevice.MXDeviceInstance.SetSymbologyTypeEnabled(symbologyType, enabled);
            }
        }

        public override void SetAllSymbologiesEnabled(bool enabled)
        {
            // The device is cleared first, so after SetAllSymbologiesEnabled(true) only the listed
            // keys that exist in SymbologySettings are enabled, and
            // SetAllSymbologiesEnabled(false) leaves all of them off.
            MXDevice.MXDeviceInstance.DisableAllSymbologies();
            foreach (var symbol in _symbologyKeys)
            {
                if (SymbologySettings.ContainsKey(symbol))
                {
                    SetSymbologyEnabled(symbol, enabled);
                }
            }
        }

        /// <summary>
        /// Values are nullable. Only the keys matter for the filter in SetSymbologyEnabled, and
        /// SetSymbologyEnabled overwrites the value.
        /// </summary>
        protected abstract Dictionary<CodeType, bool?> SymbologySettings { get; }

        /// <summary>
        /// Resets the sleep timeout once per batch, then raises one OnScanEvent per result that has
        /// a code. Every event in a batch carries the same finished flag.
        /// </summary>
        internal virtual void OnDeviceScanResults(IReaderDevice readerDevice, List<MXDeviceReadResult> results, bool finished)
        {
            ResetDeviceSleepTimeout();
            foreach (var readResult in results)
            {
                if (!string.IsNullOrEmpty(readResult.ScannedCode))
                {
                    // Bad reads are still reported, with Status Failure, as long as they have a
                    // code.
                    var error = readResult.IsGoodRead ? "GOOD READ" : "BAD READ";

                    var args = new CodeScanCompletedEventArgs
                    {
                        Code = readResult.ScannedCode,
                        Status = readResult.IsGoodRead ? CodeScanCompletedStatus.Success : CodeScanCompletedStatus.Failure,
                        TypeData = readResult.Symbology.ToUpper(),
                        Error = error,
                        IsFinished = finished
                    };

                    var showCode = true;
                    // When 1D symbols are off, only the 2D names listed here pass. For example, a
                    // symbology "Data Matrix" becomes "DATA MATRIX" and is shown, while "Code 128"
                    // becomes "CODE 128" and is dropped.
                    if (!Enable1DSymbols)
                    {
                        switch (args.TypeData)
                        {
                            case "DATAMATRIX":
                            case "DOTCODE":
                            case "DATA MATRIX":
                            case "DOT CODE":
                            case "QR":
                                // show code normally
                                break;
                            default:
                                // Ignore this symbol
                                showCode = false;
                                break;
                        }
                    }

                    if (showCode)
                    {
                        OnScanEvent?.Invoke(this, args);
                    }
                }
            }
        }

        public override ScannerDescriptor GetDescriptor()
        {
            // Each field holds a label and the live value read from the device; the SDK version is
            // a fixed text.
            return new ScannerDescriptor
            {
                Model = $"Model: {MXDevice.MXDeviceInstance.DeviceType}",
                Firmware = $"Firmware: {MXDevice.MXDeviceInstance.FirmwareVersion}",
                SerialNumber = $"SerialNumber: {MXDevice.MXDeviceInstance.SerialNumber}",
                SDKVersion = "SDK Version: Unknow"
            };
        }

        /// <summary>
        /// Read from the device on every access; nothing is cached.
        /// </summary>
        public override int AntennaPower => MXDevice.MXDeviceInstance.AntennaPower;
    }
}
