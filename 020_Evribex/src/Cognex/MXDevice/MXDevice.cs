/*
 * Wraps one Cognex reader behind the app's reader interface, through a single shared instance.
 * InitDevice stores the settings that Connect later reads to choose between the phone camera and
 * the attached reader. Connect subscribes Read, which drops reads of symbologies turned off, may
 * beep, and raises OnResults. Commands such as trigger and beep go through Send, whose failures
 * surface as OnTriggerError rather than exceptions, and most other interface members throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Com.Cognex.Dataman.Sdk;

namespace Evribex.Cognex.MXDevice
{
    /// <summary>
    /// The Cognex reader the app talks to (MX series or DataMan), one per app. It connects to the attached reader,
    /// loads a configuration into it, drives its trigger, and hands on its reads of the symbologies turned on.
    /// </summary>
    internal class MXDevice : IReaderDevice
    {
        public static MXDevice MXDeviceInstance { get; } = new MXDevice();

        /// <summary>
        /// Names of symbologies turned off, compared exactly and case-sensitively; when empty,
        /// every read passes.
        /// </summary>
        private readonly HashSet<string> symbologiesOff = new HashSet<string>();
        /// <summary>
        /// Null while disconnected; each method that uses the reader checks it first.
        /// </summary>
        private DataManSystem system;
        /// <summary>
        /// On by default, so each accepted read sends a beep command until SetAutomaticBeep(false).
        /// </summary>
        private bool automaticBeep = true;

        /// <summary>
        /// Null when the SDK assembly carries no version.
        /// </summary>
        public string SDKVersion => typeof(DataManSystem).Assembly.GetName().Version?.ToString();

        public event TriggerErrorHandler OnTriggerError;
        public event ConnectionHandler OnConnected;
        public event DisconnectionHandler OnDisconnected;
        public event ResultsHandler OnResults;
        public event DMCCResponseHandler OnDMCCResponse;
        public event BatteryDeviceLevelHandler OnBatteryDeviceLevel;
        public event ChargerPresenceHandler OnChargerPresence;
        public event ConfigurationLoadHandler OnConfigurationLoaded;
        public event SaveSettingsHandler OnSettingsSaved;
        public event FirmwareUpgradeHandler OnFirmwareUpgraded;
        public event EmergencyShutDownHandler OnEmergencyShutdown;

        public MXDeviceInitSettings Settings { get; private set; }
        public MXTriggerModes TriggerMode { get; set; }
        public int BatteryDeviceLevel { get; set; }
        public string DeviceType { get; set; }
        public string FirmwareVersion { get; set; }
        public string SerialNumber { get; set; }
        public int? Temperature { get; set; }
        public int DoubleReadTimeout { get; set; }
        public int AntennaPower { get; set; }

        /// <summary>
        /// Only stores values; nothing here is sent to the reader, and DoubleReadTimeout and
        /// AntennaPower are not used elsewhere in this class.
        /// </summary>
        public void InitDevice(MXDeviceInitSettings deviceSettings)
        {
            Settings = deviceSettings;
            DoubleReadTimeout = deviceSettings.DoubleReadTimeout;
            AntennaPower = deviceSettings.RFID_AntennaPower;
        }

        public void Connect()
        {
            // The phone's camera reads into the preview the app gives it; the other readers are the one attached.
            system = Settings?.DeviceType == MXDeviceType.CameraDevice
                ? Com.Cognex.Mobile.Barcode.Sdk.PhoneCamera.Open(Settings.DevicePreviewViewGroup, Settings.SDKLicense)
                : DataManSystem.Attached;
            // A missing reader is reported through OnConnected with false and a message, not with
            // an exception.
            if (system == null)
            {
                OnConnected?.Invoke(this, false, "No Cognex device found.");
                return;
            }

            system.Connect();
            // Removing before adding keeps a single subscription when Connect is called again on
            // the same system, so a read is not raised twice.
            system.ReadString -= Read;
            system.ReadString += Read;
            // Reader details are copied once here; GetBatteryDeviceLevel later raises the current
            // level but does not update BatteryDeviceLevel.
            DeviceType = system.DeviceType;
            FirmwareVersion = system.FirmwareVersion;
            SerialNumber = system.SerialNumber;
            BatteryDeviceLevel = system.BatteryLevel;
            OnConnected?.Invoke(this, true, null);
            OnChargerPresence?.Invoke(this, system.OnCharger ? "ON" : "OFF");
        }

        /// <summary>
        /// Nothing is raised when no reader is connected.
        /// </summary>
        public void Disconnect()
        {
            if (system == null)
            {
                return;
            }

            // The handler is detached before the system is dropped, so the released system keeps
            // no subscription back to this instance.
            system.ReadString -= Read;
            system.Disconnect();
            system = null;
            OnDisconnected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Disconnects and unsubscribes every listener.</summary>
        public void Release()
        {
            // Disconnect runs before the events are cleared, so the current OnDisconnected
            // listeners still hear of it.
            Disconnect();
            OnTriggerError = null;
            OnConnected = null;
            OnDisconnected = null;
            OnResults = null;
            OnBatteryDeviceLevel = null;
            OnChargerPresence = null;
            OnConfigurationLoaded = null;
        }

        public void LoadConfiguration(byte[] data)
        {
            if (system == null)
            {
                OnConfigurationLoaded?.Invoke(this, false, "No Cognex device connected.");
                return;
            }

            // Success is raised once the SDK call returns; an exception from it propagates and
            // raises nothing.
            system.LoadConfiguration(data);
            OnConfigurationLoaded?.Invoke(this, true, null);
        }

        public void StartScanning() => Send("TRIGGER ON");

        public void StopScanning() => Send("TRIGGER OFF");

        /// <summary>
        /// TriggerMode is recorded before the command is sent, so it changes even when the send
        /// fails.
        /// </summary>
        public void SetTriggerManualMode()
        {
            TriggerMode = MXTriggerModes.Manual;
            Send("SET TRIGGER.TYPE 2");
        }

        public void SetTriggerPresentationMode()
        {
            TriggerMode = MXTriggerModes.Presentation;
            Send("SET TRIGGER.TYPE 4");
        }

        public void SetAutomaticBeep(bool enabled) => automaticBeep = enabled;

        /// <summary>
        /// For example Beep(1, 2) sends "BEEP 1 2", the same command Read sends for the automatic
        /// beep.
        /// </summary>
        public void Beep(int repetition, int level) => Send($"BEEP {repetition} {level}");

        public void SetSymbologyTypeEnabled(string symbologyType, bool enabled)
        {
            // Adding a name twice or removing one not present is harmless; names are not checked
            // against SymbologyType.
            if (enabled) symbologiesOff.Remove(symbologyType);
            else symbologiesOff.Add(symbologyType);
        }

        public void DisableAllSymbologies()
        {
            // Takes every public static string field of SymbologyType as a symbology name; to turn
            // one back on, call SetSymbologyTypeEnabled with true for its name.
            foreach (var field in typeof(SymbologyType).GetFields())
            {
                if (field.IsStatic && field.GetValue(null) is string name) symbologiesOff.Add(name);
            }
        }

        public void SetCameraCustomOverlay(bool enabled)
        {
        }

        /// <summary>
        /// Raises 0 when no reader is connected.
        /// </summary>
        public void GetBatteryDeviceLevel() => OnBatteryDeviceLevel?.Invoke(this, system?.BatteryLevel ?? 0);

        public bool IsScannerOnCharger() => system?.OnCharger ?? false;

        private void Send(string command)
        {
            // A status of 0 is success; any other status and a missing reader both raise
            // OnTriggerError with the command text.
            if (system == null || system.SendCommand(command).Status != 0)
            {
                OnTriggerError?.Invoke(this, $"{command} failed: no Cognex device connected.");
            }
        }

        private void Read(string code, string symbology)
        {
            // The symbology name from the reader must match a stored name exactly for the read to
            // be dropped.
            if (symbologiesOff.Contains(symbology))
            {
                return;
            }

            // The beep is sent before the results are raised, and its failure goes to
            // OnTriggerError without stopping the read.
            if (automaticBeep) Send("BEEP 1 2");
            // Each read is raised on its own as a one-item list marked as a good read.
            OnResults?.Invoke(this, new List<MXDeviceReadResult> { new MXDeviceReadResult { ScannedCode = code, Symbology = symbology, IsGoodRead = true } }, true);
        }

        // What the app does not use on these readers.
        public void SaveSettings() => throw new NotSupportedException();
        public void LoadConfigurationFromAssets(string AssetName) => throw new NotSupportedException();
        public void UpdateFirmware(byte[] data, int FileSize) => throw new NotSupportedException();
        public void SetPowerOffTimeout(int seconds) => throw new NotSupportedException();
        public void SetAutomaticAndroidRole() => throw new NotSupportedException();
        public void SetAccessoryAndroidRole() => throw new NotSupportedException();
        public void SetDeviceAndroidRole() => throw new NotSupportedException();
        public void SetPowerOffEnabled(bool enabled) => throw new NotSupportedException();
        public void SetAOASwitchTimeout(int ms) => throw new NotSupportedException();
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
        public void OutputUserEvent(byte eventNumber) => throw new NotSupportedException();
        public void SetROI(int left, int right, int top, int bottom) => throw new NotSupportedException();
    }
}
