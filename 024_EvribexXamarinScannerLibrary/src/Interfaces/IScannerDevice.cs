/*
 * Common contract for scanner backends. It covers setup through InitDevice with an
 * InitScannerSettings, connection, scanning, beeps, symbology and camera options, configuration,
 * firmware and I/O lines. Almost every action returns void, so outcomes reach callers through the
 * events at the top: connection, saved settings, loaded configuration, firmware upgrade, device
 * info and line values. Only Ping and IsScannerOnCharger return a value directly.
 */
using Android.Graphics;
using Evribex.XamarinScannerLibrary.Helpers;

namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal interface IScannerDevice
    {
        event ConnectionHandler OnConnected;
        event DisconnectionHandler OnDisconnected;
        event ResultsHandler OnResults;
        event BatteryStatusHandler OnBatteryStatus;
        event ErrorHandler OnError;
        event ConfigurationLoadHandler OnConfigurationLoaded;
        event SaveSettingsHandler OnSettingsSaved;
        event FirmwareUpgradeHandler OnFirmwareUpgraded;
        event EmergencyShutdownHandler OnEmergencyShutdown;
        event DeviceInfoHandler OnDeviceInfo;
        event LineInputChangeHandler OnLineInputChange;
        event LineOutputChangeHandler OnLineOutputChange;

        Constants.ScannerTypes ScannerType { get; set; }
        Constants.TriggerModes TriggerMode { get; set; }
        int BatteryLevel { get; set; }
        string DeviceType { get; set; }
        string FirmwareVersion { get; set; }
        string SerialNumber { get; set; }
        /// <summary>
        /// Nullable, so a device can report no temperature at all rather than a placeholder number.
        /// </summary>
        int? Temperature { get; set; }
        int DoubleReadTimeout { get; set; }
        int AntennaPower { get; set; }

        void InitDevice(InitScannerSettings settings);
        void Connect();
        void Disconnect();
        void StartScanning();
        void StopScanning();
        void SaveSettings();
        void LoadConfiguration(byte[] data);
        void LoadConfigurationFromAssets(string assetName);
        /// <summary>
        /// fileSize is a separate argument from data's own length.
        /// </summary>
        void UpdateFirmware(byte[] data, int fileSize);

        void SetPowerOFFTimeout(int seconds);
        void SetAndroidRole(Constants.AndroidRoles role);
        void SetPowerOFFEnabled(bool enabled);
        void SetAOASwitchTimeout(int ms);
        void Beep(int repetition, int level);
        void GoodReadBeep();
        void WarningBeep();
        void DoubleReadBeep();
        void TaskCompletedBeep();
        void SetAutomaticBeepEnabled(bool enabled);
        void SetTriggerMode(Constants.TriggerModes mode);
        void SetTargetDecodingEnabled(bool enabled);
        void SetCenteringWindow(int centerX, int centerY, int sizeX, int sizeY);
        void SetPhysicalTriggerButtonEnabled(bool enabled);
        /// <summary>
        /// Takes a plain string, and SymbologyType's constants are such strings.
        /// </summary>
        void SetSymbologyTypeEnabled(string symbType, bool enabled);
        void SetImageTransfertEnabled(bool enabled);
        bool IsScannerOnCharger();
        void Release();

        /// <summary>
        /// These take a byte, so values are limited to 0 through 255.
        /// </summary>
        void SetDecoderEffort(byte value);
        void SetDecoderMaxScanTimeout(byte value);
        void SetCameraZoomLevels(int value1, int value2);
        void SetCameraOverlayCodeLineColor(Color color);
        void SetCameraScanningRectangle(string symbologyType, Rect rect);
        void SetCameraCustomOverlay(bool enabled);
        void DisableAllSymbologies();

        void OutputUserEvent(byte eventNumber);
        void SetROI(int left, int top, int right, int bottom);
        void SendCustomCommand(string command);

        bool Ping();

        void SetLineOutputValue(byte value);
        /// <summary>
        /// Both return nothing; OnLineOutputChange and OnLineInputChange carry a line number
        /// together with its value.
        /// </summary>
        void GetLineOutputValue(byte output);
        void GetLineInputValue(byte input);
    }
}
