/*
 * Adapts the static RFD2000 driver to the app's IReaderDevice interface through one process-wide
 * instance. The private constructor subscribes once to the driver's static events and re-raises
 * each one as an event of this instance, so every connection, battery, read and error report
 * reaches the app through MXDeviceInstance. Antenna power and double-read timeout have no storage
 * here; they pass straight through to the driver's statics. InitDevice copies the app's settings
 * into the driver before initializing it. The trigger-mode setters then enable scanning, and
 * Connect, Release and the scan calls forward to the driver. Calls the sled does not support throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;

#nullable disable
namespace Evribex.Zebra.MXDevice
{
    /// <summary>
    /// The Zebra RFID sled the app talks to, one per app, over the RFD2000 driver. Each tag read reaches the app as
    /// a read result holding the decoded code: an SGTIN-198 becomes the GS1 element string a GS1 DataMatrix carries,
    /// and is named so. The driver's error texts are handed on unchanged.
    /// </summary>
    internal class MXDevice : IReaderDevice
    {
        /// <summary>
        /// The constructor is private, so this is the only instance, and the driver's static events
        /// below are subscribed exactly once per process.
        /// </summary>
        public static MXDevice MXDeviceInstance { get; } = new MXDevice();

        private MXDevice()
        {
            // A connection from the driver is always reported as a success with no message; failed
            // connections arrive through the error handler further down.
            RFD2000.OnDeviceConnected += reader => OnConnected?.Invoke(this, true, null);
            RFD2000.OnDeviceDisconnected += reader => OnDisconnected?.Invoke(this, EventArgs.Empty);
            // The level is stored first so that GetBatteryDeviceLevel can replay it later. The
            // charging flag becomes the text "ON" or "OFF", and the cause argument is not passed
            // on.
            RFD2000.OnBatteryStatusUpdate += (level, charging, cause) =>
            {
                BatteryDeviceLevel = level;
                OnBatteryDeviceLevel?.Invoke(this, level);
                OnChargerPresence?.Invoke(this, charging ? "ON" : "OFF");
            };
            // Each driver item becomes one read result holding the decoded text, or the raw tag ID
            // when nothing was decoded. For example, an item with DecodedTag null and TagID "ABC"
            // is reported as "ABC". Every result is marked a good read and labeled DATAMATRIX, and
            // the finished flag is passed through unchanged.
            RFD2000.OnReadResult += (reader, items, finished) => OnResults?.Invoke(this,
                items.Select(i => new MXDeviceReadResult { ScannedCode = i.DecodedTag ?? i.TagID, IsGoodRead = true, Symbology = "DATAMATRIX" }).ToList(), finished);
            // Messages starting with the driver's ERROR_CONNECTION prefix are treated as a failed
            // connection and passed to OnConnected with false and the message. The comparison is
            // ordinal and so case-sensitive. All other messages go to OnTriggerError.
            RFD2000.OnErrorTrigger += (reader, message) =>
            {
                if (message.StartsWith(RFD2000.ERROR_CONNECTION, StringComparison.Ordinal)) OnConnected?.Invoke(this, false, message);
                else OnTriggerError?.Invoke(this, message);
            };
        }

        public event TriggerErrorHandler OnTriggerError;
        public event ConnectionHandler OnConnected;
        public event DisconnectionHandler OnDisconnected;
        public event ResultsHandler OnResults;
        public event BatteryDeviceLevelHandler OnBatteryDeviceLevel;
        public event ChargerPresenceHandler OnChargerPresence;
        /// <summary>
        /// Raised only by LoadConfiguration, which always reports success with no message.
        /// </summary>
        public event ConfigurationLoadHandler OnConfigurationLoaded;
        public event SaveSettingsHandler OnSettingsSaved;
        public event FirmwareUpgradeHandler OnFirmwareUpgraded;
        public event EmergencyShutDownHandler OnEmergencyShutdown;

        /// <summary>
        /// Records which trigger-mode method ran last; the driver itself receives only EnableScan
        /// in either case.
        /// </summary>
        public MXTriggerModes TriggerMode { get; set; }
        /// <summary>
        /// Holds the last level received from the driver's battery update, and stays 0 until the
        /// first update arrives.
        /// </summary>
        public int BatteryDeviceLevel { get; set; }
        public string DeviceType { get; set; } = "RFD2000";
        public string FirmwareVersion { get; set; } = string.Empty;
        public string SerialNumber { get; set; }
        public int? Temperature { get; set; }

        /// <summary>
        /// Reads and writes go straight to the driver's static value, so this property and
        /// InitDevice change the same setting.
        /// </summary>
        public int DoubleReadTimeout
        {
            get => RFD2000.DoubleReadTimeout;
            set => RFD2000.DoubleReadTimeout = value;
        }

        /// <summary>
        /// Like DoubleReadTimeout, this is the driver's static value, not a copy.
        /// </summary>
        public int AntennaPower
        {
            get => RFD2000.AntennaPower;
            set => RFD2000.AntennaPower = value;
        }

        /// <summary>
        /// The timeout, regex filter and decoder switch are set first, so they are already in place
        /// when the driver's InitDevice runs with the activity.
        /// </summary>
        public void InitDevice(MXDeviceInitSettings deviceSettings)
        {
            RFD2000.DoubleReadTimeout = deviceSettings.DoubleReadTimeout;
            RFD2000.CodeRegexpFilter = deviceSettings.CodeRegexpFilter;
            RFD2000.UseEPCDecoder = deviceSettings.UseEPCDecoder;
            RFD2000.InitDevice(deviceSettings.DeviceActivity);
        }

        public void Connect() => RFD2000.Connect();

        /// <summary>
        /// Only disables scanning on the driver and raises nothing itself; OnDisconnected comes
        /// only from the driver's disconnected event.
        /// </summary>
        public void Disconnect() => RFD2000.DisableScan();

        public void Release() => RFD2000.Release();

        public void StartScanning() => RFD2000.StartScan();

        public void StopScanning() => RFD2000.StopScan();

        public void SetAutomaticBeep(bool enabled) => RFD2000.AutomaticBeep = enabled;

        /// <summary>
        /// Both trigger modes enable scanning the same way; they differ only in the TriggerMode
        /// value they record.
        /// </summary>
        public void SetTriggerManualMode()
        {
            TriggerMode = MXTriggerModes.Manual;
            RFD2000.EnableScan();
        }

        public void SetTriggerPresentationMode()
        {
            TriggerMode = MXTriggerModes.Presentation;
            RFD2000.EnableScan();
        }

        /// <summary>An RFID sled takes no scanner configuration file.</summary>
        public void LoadConfiguration(byte[] data) => OnConfigurationLoaded?.Invoke(this, true, null);

        /// <summary>Tags have no symbologies.</summary>
        public void SetSymbologyTypeEnabled(string symbologyType, bool enabled)
        {
        }

        public void DisableAllSymbologies()
        {
        }

        /// <summary>
        /// Does not query the sled: it re-raises the level stored by the last battery update, which
        /// is 0 before any update.
        /// </summary>
        public void GetBatteryDeviceLevel() => OnBatteryDeviceLevel?.Invoke(this, BatteryDeviceLevel);

        /// <summary>
        /// Always false here; charger presence is reported only through OnChargerPresence when a
        /// battery update arrives.
        /// </summary>
        public bool IsScannerOnCharger() => false;

        // What the app does not use on this sled.
        public void SaveSettings() => throw new NotSupportedException();
        public void LoadConfigurationFromAssets(string AssetName) => throw new NotSupportedException();
        public void UpdateFirmware(byte[] data, int FileSize) => throw new NotSupportedException();
        public void SetPowerOffTimeout(int seconds) => throw new NotSupportedException();
        public void SetAutomaticAndroidRole() => throw new NotSupportedException();
        public void SetAccessoryAndroidRole() => throw new NotSupportedException();
        public void SetDeviceAndroidRole() => throw new NotSupportedException();
        public void SetPowerOffEnabled(bool enabled) => throw new NotSupportedException();
        public void SetAOASwitchTimeout(int ms) => throw new NotSupportedException();
        public void Beep(int repetition, int level) => throw new NotSupportedException();
        public void GoodReadBeep() => throw new NotSupportedException();
        public void WarningBeep() => throw new NotSupportedException();
        public void DoubleReadBeep() => throw new NotSupportedException();
        public void TaskCompletedBeep() => throw new NotSupportedException();
        public void SetTargetDecoding(bool enabled) => throw new NotSupportedException();
        public void SetCenteringWindow(int centerX, int centerY, int sizeX, int sizeY) => throw new NotSupportedException();
        public void SetTriggerSelfMode() => throw new NotSupportedException();
        public void DisableGripTriggerButton() => throw new NotSupportedException();
        public void EnableGripTriggerButton() => throw new NotSupportedException();
        public void EnableImageTransfert() => throw new NotSupportedException();
        public void DisableImageTransfert() => throw new NotSupportedException();
        public void SetDecoderEffort(byte value) => throw new NotSupportedException();
        public void SetDecoderMaxScanTimeout(byte value) => throw new NotSupportedException();
        public void SetCameraZoomLevels(int value1, int value2) => throw new NotSupportedException();
        public void SetCameraOverlayCodeLineColor(Color color) => throw new NotSupportedException();
        public void SetCameraScanningRectangle(string symbologyType, Rect rect) => throw new NotSupportedException();
        public void SetCameraCustomOverlay(bool enabled) => throw new NotSupportedException();
        public void OutputUserEvent(byte eventNumber) => throw new NotSupportedException();
        public void SetROI(int left, int right, int top, int bottom) => throw new NotSupportedException();
    }
}
