/*
 * Declares what a scanner-device wrapper offers the app: delegate types for the callbacks it
 * raises, the trigger-mode and device-type enums, and the IReaderDevice interface with its
 * settable state, events and void commands. Every delegate passes the raising IReaderDevice as its
 * first argument, so one handler method can serve several sources. Commands return nothing.
 * Outcomes such as connection, configuration load, settings save and firmware upgrade come back
 * through the matching events. The managers below call InitDevice in their constructor and attach
 * their handlers to these events before connecting.
 */
namespace Evribex.Cognex.MXDevice
{
    using Android.Graphics;
    using Com.Cognex.Dataman.Sdk;
    using System;
    using System.Collections.Generic;

    using DmccResponse = Com.Cognex.Dataman.Sdk.DmccResponse;

    internal delegate void FirmwareVersionHandler(IReaderDevice m, string version);
    internal delegate void SerialNumberHandler(IReaderDevice m, string serial);
    /// <summary>
    /// Reports the end of a connection attempt: result gives success and errorMessage the reason on
    /// failure. The managers below treat a false result as the device not being detected.
    /// </summary>
    internal delegate void ConnectionHandler(IReaderDevice m, bool result, string errorMessage);
    internal delegate void DisconnectionHandler(IReaderDevice m, EventArgs e);
    internal delegate void ResultsHandler(IReaderDevice m, List<MXDeviceReadResult> results, bool finished);
    internal delegate void DeviceTypeHandler(IReaderDevice m, string deviceType);
    internal delegate void DMCCResponseHandler(IReaderDevice m, string command, DmccResponse response);
    internal delegate void BatteryDeviceLevelHandler(IReaderDevice m, int batteryLevel);
    internal delegate void TriggerErrorHandler(IReaderDevice m, string errorMessage);
    /// <summary>
    /// The status string is forwarded unchanged by the base manager as the payload of its
    /// cradle-change event.
    /// </summary>
    internal delegate void ChargerPresenceHandler(IReaderDevice m, string status);
    /// <summary>
    /// Shares its result-and-message shape with the settings-save and firmware-upgrade callbacks.
    /// On a failed load the manager forwards errorMessage under the "Error" key.
    /// </summary>
    internal delegate void ConfigurationLoadHandler(IReaderDevice m, bool result, string errorMessage);
    internal delegate void SaveSettingsHandler(IReaderDevice m, bool result, string errorMessage);
    internal delegate void FirmwareUpgradeHandler(IReaderDevice m, bool result, string errorMessage);
    internal delegate void EmergencyShutDownHandler(IReaderDevice m, string reason);
    /// <summary>
    /// The managers pick Manual for one-shot scans and Presentation for continuous scans, through
    /// SetTriggerManualMode and SetTriggerPresentationMode.
    /// </summary>
    internal enum MXTriggerModes
    {
        Manual,
        Presentation,
        Self
    }
    /// <summary>
    /// Public, unlike the rest of this file. The managers pass MXDevice for the MX series and
    /// DatamanDevice for DataMan units through MXDeviceInitSettings.DeviceType.
    /// </summary>
    public enum MXDeviceType { MXDevice, CameraDevice, DatamanDevice, Zebra_RFD2000, Memor10 }


    internal interface IReaderDevice
    {

        MXTriggerModes TriggerMode { get; set; }

        int BatteryDeviceLevel { get; set; }

        /// <summary>
        /// DeviceType and FirmwareVersion together form the default configuration file name, so
        /// both need values before a configuration is looked up.
        /// </summary>
        string DeviceType { get; set; }
        string FirmwareVersion { get; set; }
        string SerialNumber { get; set; }
        int? Temperature { get; set; }

        int DoubleReadTimeout { get; set; }
        int AntennaPower { get; set; }

        event ConnectionHandler OnConnected;
        event DisconnectionHandler OnDisconnected;

        event ResultsHandler OnResults;

        event DMCCResponseHandler OnDMCCResponse;

        event BatteryDeviceLevelHandler OnBatteryDeviceLevel;

        event ChargerPresenceHandler OnChargerPresence;

        event ConfigurationLoadHandler OnConfigurationLoaded;

        event SaveSettingsHandler OnSettingsSaved;

        event FirmwareUpgradeHandler OnFirmwareUpgraded;

        event EmergencyShutDownHandler OnEmergencyShutdown;
        void InitDevice(MXDeviceInitSettings deviceSettings);

        void Connect();
        void Disconnect();

        void StartScanning();
        void StopScanning();

        void SaveSettings();


        /// <summary>
        /// Takes the raw configuration bytes. UpdateConfiguration only calls it with a non-empty
        /// array, and the manager learns the outcome through OnConfigurationLoaded.
        /// </summary>
        void LoadConfiguration(Byte[] data);
        void LoadConfigurationFromAssets(string AssetName);

        void UpdateFirmware(Byte[] data, int FileSize);

        void SetPowerOffTimeout(int seconds);

        void SetAutomaticAndroidRole();
        void SetAccessoryAndroidRole();
        void SetDeviceAndroidRole();

        void SetPowerOffEnabled(bool enabled);

        void SetAOASwitchTimeout(int ms);


        /// <summary>
        /// The managers call this with a repetition of 1, 2 or 3 and always level 2. A zero count
        /// is filtered out before the call.
        /// </summary>
        void Beep(int repetition, int level);

        void GoodReadBeep();

        void WarningBeep();

        void DoubleReadBeep();

        void TaskCompletedBeep();

        void SetAutomaticBeep(bool enabled);

        void SetTriggerPresentationMode();
        void SetTargetDecoding(bool enabled);
        void SetCenteringWindow(int centerX, int centerY, int sizeX, int sizeY);

        void SetTriggerManualMode();

        void SetTriggerSelfMode();

        void DisableGripTriggerButton();
        void EnableGripTriggerButton();

        void GetBatteryDeviceLevel();

        Boolean IsScannerOnCharger();

        void SetSymbologyTypeEnabled(String symbologyType, Boolean enabled);

        void EnableImageTransfert();

        void DisableImageTransfert();

        void Release();

        void SetDecoderEffort(byte value);

        void SetDecoderMaxScanTimeout(byte value);

        void SetCameraZoomLevels(int value1, int value2);
        void SetCameraOverlayCodeLineColor(Color color);

        void SetCameraScanningRectangle(string symbologyType, Rect rect);

        void SetCameraCustomOverlay(bool enabled);
        void DisableAllSymbologies();

        void OutputUserEvent(byte eventNumber);

        void SetROI(Int32 left, Int32 right, Int32 top, Int32 bottom);
    }
}
