using Android.Graphics;
using Android.Util;

using System;

#if __ANDROID__ && !__IOS__ && !__WINDOWS__
namespace Evribex.Zebra.MXDevice
{
    internal delegate void BatteryDeviceLevelHandler(IReaderDevice m, int batteryLevel);
    internal delegate void ChargerPresenceHandler(IReaderDevice m, string status);
    internal delegate void ConfigurationLoadHandler(IReaderDevice m, bool result, string errorMessage);
    internal delegate void ConnectionHandler(IReaderDevice m, bool result, string errorMessage);
    internal delegate void DeviceTypeHandler(IReaderDevice m, string deviceType);
    internal delegate void DisconnectionHandler(IReaderDevice m, EventArgs e);
    internal delegate void EmergencyShutDownHandler(IReaderDevice m, string reason);
    internal delegate void FirmwareUpgradeHandler(IReaderDevice m, bool result, string errorMessage);
    internal delegate void FirmwareVersionHandler(IReaderDevice m, string version);
    internal interface IReaderDevice
    {

        event ConnectionHandler OnConnected;
        event DisconnectionHandler OnDisconnected;
        event ResultsHandler OnResults;
        event BatteryDeviceLevelHandler OnBatteryDeviceLevel;
        event ChargerPresenceHandler OnChargerPresence;
        event ConfigurationLoadHandler OnConfigurationLoaded;
        event SaveSettingsHandler OnSettingsSaved;
        event FirmwareUpgradeHandler OnFirmwareUpgraded;
        event EmergencyShutDownHandler OnEmergencyShutdown;
        MXTriggerModes TriggerMode { get; set; }
        int BatteryDeviceLevel { get; set; }
        string DeviceType { get; set; }
        string FirmwareVersion { get; set; }
        string SerialNumber { get; set; }
        int? Temperature { get; set; }
        int DoubleReadTimeout { get; set; }
        int AntennaPower { get; set; }
        void InitDevice(MXDeviceInitSettings deviceSettings);
        void Connect();
        void Disconnect();
        void StartScanning();
        void StopScanning();
        void SaveSettings();
        void LoadConfiguration(byte[] data);
        void LoadConfigurationFromAssets(string AssetName);
        void UpdateFirmware(byte[] data, int FileSize);
        void SetPowerOffTimeout(int seconds);
        void SetAutomaticAndroidRole();
        void SetAccessoryAndroidRole();
        void SetDeviceAndroidRole();
        void SetPowerOffEnabled(bool enabled);
        void SetAOASwitchTimeout(int ms);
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
        bool IsScannerOnCharger();
        void SetSymbologyTypeEnabled(string symbologyType, bool enabled);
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
        void SetROI(int left, int right, int top, int bottom);
    }
    internal enum MXTriggerModes
    {
        Manual = 0,
        Presentation = 1,
        Self = 2
    }
    public enum MXDeviceType
    {
        MXDevice,
        CameraDevice,
        DatamanDevice,
        Zebra_RFD2000,
        Memor10,

    }
}
#endif
