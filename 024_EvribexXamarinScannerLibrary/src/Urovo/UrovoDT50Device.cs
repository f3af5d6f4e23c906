/*
 * Connects the app to the DT50 scan engine by listening for its decode broadcasts instead of
 * driving the engine. Connect registers a DecodeReceiver for ACTION_DECODE once. Each broadcast
 * goes to Decoded, which reads the code and the engine symbology from the intent's extras. Decoded
 * filters the read through the per-symbology map and the all-off flag, then raises OnResults with
 * one result. Disconnect, Release and Dispose unregister the receiver and drop it, so Connect can
 * register a new one. InitDevice only stores values, and trigger, beep and engine-configuration
 * calls throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Device.Scanner.Configuration;
using Android.Graphics;
using Evribex.XamarinScannerLibrary.Helpers;
using Evribex.XamarinScannerLibrary.Interfaces;
using Evribex.XamarinScannerLibrary.Objects;

namespace Evribex.XamarinScannerLibrary.Urovo
{
    /// <summary>
    /// The scan engine of a Urovo DT50. The engine hands each read to the app as the ACTION_DECODE broadcast; the
    /// device layer turns it into a read result named with this library's symbology names, and drops the reads of
    /// symbologies turned off.
    /// </summary>
    internal class UrovoDT50Device : IScannerDevice, IDisposable
    {
        /// <summary>Whether the device stands on its charger; the battery receiver reports it.</summary>
        public static bool Charging { get; set; }

        /// <summary>
        /// Holds per-symbology switches set by SetSymbologyTypeEnabled; a symbology with no entry
        /// follows allSymbologiesOff instead. The key is the engine's Symbology, so two library
        /// names that map to the same engine value share one entry, and the later call wins.
        /// </summary>
        private readonly Dictionary<Symbology, bool> symbologies = new Dictionary<Symbology, bool>();
        /// <summary>
        /// Set by DisableAllSymbologies and not cleared anywhere in this class. After it, only
        /// symbologies enabled explicitly afterwards are reported.
        /// </summary>
        private bool allSymbologiesOff;
        /// <summary>
        /// Non-null exactly while the receiver is registered. Connect and Disconnect test it, so
        /// the receiver is never registered twice and never unregistered when it was not
        /// registered; Android throws in that second case.
        /// </summary>
        private DecodeReceiver receiver;

        public event ConnectionHandler OnConnected;
        public event DisconnectionHandler OnDisconnected;
        public event ResultsHandler OnResults;
        public event BatteryStatusHandler OnBatteryStatus;
        public event ErrorHandler OnError;
        public event ConfigurationLoadHandler OnConfigurationLoaded;
        public event SaveSettingsHandler OnSettingsSaved;
        public event FirmwareUpgradeHandler OnFirmwareUpgraded;
        public event EmergencyShutdownHandler OnEmergencyShutdown;
        public event DeviceInfoHandler OnDeviceInfo;
        public event LineInputChangeHandler OnLineInputChange;
        public event LineOutputChangeHandler OnLineOutputChange;

        public Constants.ScannerTypes ScannerType { get; set; }
        public Constants.TriggerModes TriggerMode { get; set; }
        public int BatteryLevel { get; set; }
        public string DeviceType { get; set; } = "DT50";
        public string FirmwareVersion { get; set; }
        public string SerialNumber { get; set; }
        public int? Temperature { get; set; }
        public int DoubleReadTimeout { get; set; }
        public int AntennaPower { get; set; }

        /// <summary>
        /// Only records the scanner type and timeout. It neither touches the engine nor registers
        /// the receiver; registration happens in Connect.
        /// </summary>
        public void InitDevice(InitScannerSettings settings)
        {
            ScannerType = settings.DeviceType;
            DoubleReadTimeout = settings.DoubleReadTimeout;
        }

        /// <summary>
        /// A repeated Connect keeps the existing receiver but raises OnConnected again each time.
        /// </summary>
        public void Connect()
        {
            if (receiver == null)
            {
                receiver = new DecodeReceiver(this);
                // Registering on the application context keeps the receiver independent of any
                // activity; the filter admits only the ACTION_DECODE broadcast.
                Application.Context.RegisterReceiver(receiver, new IntentFilter(DTDeviceCommands.ACTION_DECODE));
            }

            OnConnected?.Invoke(this, true, null);
        }

        /// <summary>
        /// With no registered receiver it returns before raising OnDisconnected, so a second
        /// Disconnect does nothing and raises nothing.
        /// </summary>
        public void Disconnect()
        {
            if (receiver == null)
            {
                return;
            }

            Application.Context.UnregisterReceiver(receiver);
            receiver = null;
            OnDisconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Release and Dispose behave exactly like Disconnect, so the device can be connected again
        /// after either of them.
        /// </summary>
        public void Release() => Disconnect();

        public void Dispose() => Disconnect();

        /// <summary>
        /// Clearing the map also forgets earlier enables. For example, enabling QR and then calling
        /// DisableAllSymbologies drops QR reads until QR is enabled again.
        /// </summary>
        public void DisableAllSymbologies()
        {
            symbologies.Clear();
            allSymbologiesOff = true;
        }

        /// <summary>
        /// The indexer adds or overwrites an entry. Before any DisableAllSymbologies, turning one
        /// symbology off drops only that one and leaves every other symbology on.
        /// </summary>
        public void SetSymbologyTypeEnabled(string symbType, bool enabled) => symbologies[SymbologyType.SymbologyTypeToUrovo(symbType)] = enabled;

        public void SetAutomaticBeepEnabled(bool enabled)
        {
        }

        /// <summary>
        /// Returns a static flag shared by all instances, written by whatever reports the battery
        /// state.
        /// </summary>
        public bool IsScannerOnCharger() => Charging;

        private void Decoded(Intent intent)
        {
            var code = intent.GetStringExtra(DTDeviceCommands.BARCODE_STRING_TAG);
            // An intent without the type extra yields Symbology.None, which is looked up in the
            // map like any other key.
            var symbology = (Symbology)intent.GetIntExtra(DTDeviceCommands.BARCODE_TYPE_TAG, (int)Symbology.None);
            // An explicit entry decides; otherwise the read passes unless everything was turned
            // off. For example, after DisableAllSymbologies and then enabling Code128, a Code128
            // read passes because its entry is true. A QR read is dropped, because it has no entry
            // and allSymbologiesOff is true.
            var enabled = symbologies.TryGetValue(symbology, out var on) ? on : !allSymbologiesOff;
            // Reads with a missing or empty code are dropped along with disabled symbologies, so
            // no result with an empty code is ever raised.
            if (string.IsNullOrEmpty(code) || !enabled)
            {
                return;
            }

            // Each broadcast yields a list with exactly one result, and the final flag is always
            // true.
            OnResults?.Invoke(this, new List<ReadResult> { new ReadResult { ScannedCode = code, IsGoodRead = true, Symbology = NameOf(symbology) } }, true);
        }

        /// <summary>
        /// This library's name of an engine symbology, or the engine's own name when the library has none.
        /// </summary>
        private static string NameOf(Symbology symbology) =>
            typeof(SymbologyType).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => (string)f.GetValue(null))
                .FirstOrDefault(name => symbology != Symbology.None && SymbologyType.SymbologyTypeToUrovo(name) == symbology)
            ?? symbology.ToString().ToUpperInvariant();

        /// <summary>
        /// Holds the device so that the broadcast can reach its private Decoded method. A receiver
        /// registered without a handler runs OnReceive on the app's main thread, so OnResults
        /// handlers run there too.
        /// </summary>
        private sealed class DecodeReceiver : BroadcastReceiver
        {
            private readonly UrovoDT50Device device;

            public DecodeReceiver(UrovoDT50Device device) => this.device = device;

            public override void OnReceive(Context context, Intent intent) => device.Decoded(intent);
        }

        // What the DT50 engine does not offer.
        public void StartScanning() => throw new NotSupportedException();
        /// <summary>
        /// Reads come only when the engine broadcasts them, so scans cannot be started or stopped
        /// through this class.
        /// </summary>
        public void StopScanning() => throw new NotSupportedException();
        public void SaveSettings() => throw new NotSupportedException();
        public void LoadConfiguration(byte[] data) => throw new NotSupportedException();
        public void LoadConfigurationFromAssets(string assetName) => throw new NotSupportedException();
        public void UpdateFirmware(byte[] data, int fileSize) => throw new NotSupportedException();
        public void SetPowerOFFTimeout(int seconds) => throw new NotSupportedException();
        public void SetAndroidRole(Constants.AndroidRoles role) => throw new NotSupportedException();
        public void SetPowerOFFEnabled(bool enabled) => throw new NotSupportedException();
        public void SetAOASwitchTimeout(int ms) => throw new NotSupportedException();
        public void Beep(int repetition, int level) => throw new NotSupportedException();
        public void GoodReadBeep() => throw new NotSupportedException();
        public void WarningBeep() => throw new NotSupportedException();
        public void DoubleReadBeep() => throw new NotSupportedException();
        public void TaskCompletedBeep() => throw new NotSupportedException();
        public void SetTriggerMode(Constants.TriggerModes mode) => throw new NotSupportedException();
        public void SetTargetDecodingEnabled(bool enabled) => throw new NotSupportedException();
        public void SetCenteringWindow(int centerX, int centerY, int sizeX, int sizeY) => throw new NotSupportedException();
        public void SetPhysicalTriggerButtonEnabled(bool enabled) => throw new NotSupportedException();
        public void SetImageTransfertEnabled(bool enabled) => throw new NotSupportedException();
        public void SetDecoderEffort(byte value) => throw new NotSupportedException();
        public void SetDecoderMaxScanTimeout(byte value) => throw new NotSupportedException();
        public void SetCameraZoomLevels(int value1, int value2) => throw new NotSupportedException();
        public void SetCameraOverlayCodeLineColor(Color color) => throw new NotSupportedException();
        public void SetCameraScanningRectangle(string symbologyType, Rect rect) => throw new NotSupportedException();
        public void SetCameraCustomOverlay(bool enabled) => throw new NotSupportedException();
        public void OutputUserEvent(byte eventNumber) => throw new NotSupportedException();
        public void SetROI(int left, int top, int right, int bottom) => throw new NotSupportedException();
        public void SendCustomCommand(string command) => throw new NotSupportedException();
        public bool Ping() => throw new NotSupportedException();
        public void SetLineOutputValue(byte value) => throw new NotSupportedException();
        public void GetLineOutputValue(byte output) => throw new NotSupportedException();
        public void GetLineInputValue(byte input) => throw new NotSupportedException();
    }
}
