namespace Evribex.Cognex.MXDevice
{
    using System;
    using System.Collections.Generic;

    using Android.Graphics;

    /// <summary>
    /// Receives the new battery level of the device that raised the update.
    /// </summary>
    internal delegate void BatteryDeviceLevelHandler(IReaderDevice m, int batteryLevel);

    /// <summary>
    /// Receives a status text when the scanner is placed on or removed from the charger base.
    /// </summary>
    internal delegate void ChargerPresenceHandler(IReaderDevice m, string status);

    /// <summary>
    /// The result is true when the configuration was loaded. The message carries the error details
    /// otherwise.
    /// </summary>
    internal delegate void ConfigurationLoadHandler(IReaderDevice m, bool result, string errorMessage);
    
    /// <summary>
    /// Reports the outcome of an asynchronous Connect. When the result is false, the message
    /// describes why the connection failed.
    /// </summary>
    internal delegate void ConnectionHandler(IReaderDevice m, bool result, string errorMessage);

    /// <summary>
    /// Reports the type name of a discovered device.
    /// </summary>
    internal delegate void DeviceTypeHandler(IReaderDevice m, string deviceType);
    
    /// <summary>
    /// Raised when the device disconnects. It carries standard event arguments.
    /// </summary>
    internal delegate void DisconnectionHandler(IReaderDevice m, EventArgs e);
    
    /// <summary>
    /// Receives the reason the device went into emergency shutdown.
    /// </summary>
    internal delegate void EmergencyShutDownHandler(IReaderDevice m, string reason);
    
    /// <summary>
    /// The result is true when the firmware upgrade succeeded. The message carries the error
    /// otherwise.
    /// </summary>
    internal delegate void FirmwareUpgradeHandler(IReaderDevice m, bool result, string errorMessage);
    
    /// <summary>
    /// Receives the firmware version text reported by the device.
    /// </summary>
    internal delegate void FirmwareVersionHandler(IReaderDevice m, string version);

    /// <summary>
    /// Common contract for the supported reader hardware. Most properties are only usable after
    /// OnConnected has been raised. Setup must follow the order: construct, then InitDevice, then
    /// Connect.
    /// </summary>
    internal interface IReaderDevice
    {
        /// <summary>
        /// Raised once a Connect attempt ends, whether it succeeded or failed. Settings such as
        /// symbologies and beeps are best applied from this handler.
        /// </summary>
        event ConnectionHandler OnConnected;

        /// <summary>
        /// Raised when the link to the device is lost or closed.
        /// </summary>
        event DisconnectionHandler OnDisconnected;

        /// <summary>
        /// Delivers a batch of read results. The finished flag tells whether the reading session
        /// has ended.
        /// </summary>
        event ResultsHandler OnResults;

        /// <summary>
        /// Triggered when the device battery level is updated.
        /// </summary>
        event BatteryDeviceLevelHandler OnBatteryDeviceLevel;

        /// <summary>
        /// Triggered whenever the scanner is either plugged into (connecting to) the charger base or removed
        /// from (disconnecting from) the charger base.
        /// </summary>
        event ChargerPresenceHandler OnChargerPresence;

        /// <summary>
        /// Triggered when the configuration has been succesfully loaded on the reader.
        /// The result object contains information on which part of the configuration was loaded.
        /// If any error occured, the ErrorMessage shows up the data corresponding to the error.
        /// </summary>
        event ConfigurationLoadHandler OnConfigurationLoaded;

        /// <summary>
        /// This allows controls to be notified when device settings have been 
        /// saved to the device. Upon Success, the SUCCESS flag will be set to TRUE
        /// and the ERROR_MSG property will be empty otherwise ERROR_MSG will contain
        /// details of the failure and SUCCESS flaw will be FALSE.
        /// </summary>
        event SaveSettingsHandler OnSettingsSaved;

        /// <summary>
        /// This allows for notification when the firmware has been upgraded.
        /// </summary>
        event FirmwareUpgradeHandler OnFirmwareUpgraded;

        /// <summary>
        /// This allows for notification when the device went into emergency shutdown.
        /// </summary>
        event EmergencyShutDownHandler OnEmergencyShutdown;

        /// <summary>
        /// Gets or sets the scanner trigger mode.
        /// </summary>
        MXTriggerModes TriggerMode { get; set; }

        /// <summary>
        /// Gets the value corresponding to the current battery level, including due to deep discharge.
        /// </summary>
        int BatteryDeviceLevel { get; set; }

        /// <summary>
        /// Gets the type of device that has been discovered, such as Cameo or Itarus DW.
        /// This information is available only when the MXDX is connected to the AUX Port
        /// and that the device has provided the information.
        /// </summary>
        string DeviceType { get; set; }

        /// <summary>
        /// Gets the scanner firmware version.
        /// </summary>
        string FirmwareVersion { get; set; }

        /// <summary>
        /// Gets device's serial number.
        /// Works only with DataMan scanners.
        /// </summary>
        string SerialNumber { get; set; }

        /// <summary>
        /// Gets the temperature of the device in Celsius, read from the device internal temperature sensor.
        /// This property works only with AMD DataMan scanners.
        /// </summary>
        int? Temperature { get; set; }

        /// <summary>
        /// Gets or sets the amount of time, in milliseconds, after getting an image from a double read for
        /// which a second image is still considered a double read. This property works only
        /// with AMD DataMan scanners.
        /// </summary>
        int DoubleReadTimeout { get; set; }

        /// <summary>
        /// Antenna power level of the device. Units and valid range depend on the device
        /// implementation.
        /// </summary>
        int AntennaPower { get; set; }

        /// <summary>
        /// Instantiates the appropriate implementation of the reader device
        /// with initial settings. This method has to be called right after
        /// the constructor.
        /// </summary>
        /// <param name="deviceSettings">Initial device settings.</param>
        void InitDevice(MXDeviceInitSettings deviceSettings);

        /// <summary>
        /// Connects the device asynchronously. The use of the properties on the device
        /// is not available until the OnConnected event is triggered to proceed
        /// with processes like loading the configuration.
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnects the device.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Activates the scanning feature on the scanner to read barcodes and make the associated decoding if
        /// the device is not already in that state. When in trigger mode, initiates a decoding session with a trigger on.
        /// This method returns immediately.
        /// </summary>
        void StartScanning();

        /// <summary>
        /// Turns off the scanning feature on the device if it was activated and return to idle.
        /// When in trigger mode, initiates a decoding session with a trigger off.
        /// This method returns immediately.
        /// After this operation, the device is no longer scanning.
        /// </summary>
        void StopScanning();

        /// <summary>
        /// Saves settings to the device. The OnSettingsSaved event will be triggered once the operation is complete.
        /// </summary>
        void SaveSettings();

        /// <summary>
        /// Asynchronously loads the byte array into the device configuration. The OnConfigurationLoaded event will be triggered once the operation is complete.
        /// </summary>
        /// <param name="data">The configuration byte array to load.</param>
        void LoadConfiguration(byte[] data);

        /// <summary>
        /// Asynchronously loads the specified assets file into the device configuration. The OnConfigurationLoaded event will be triggered once the operation is complete.
        /// </summary>
        /// <param name="AssetName">The asset name of the cross compatibility file.</param>
        void LoadConfigurationFromAssets(string AssetName);

        /// <summary>
        /// Asynchronously the device's firmware.
        /// </summary>
        /// <param name="data">The firmware update data byte array.</param>
        /// <param name="FileSize">The total firmware byte array length.</param>
        void UpdateFirmware(byte[] data, int FileSize);

        /// <summary>
        /// Sets the power off timeout in seconds on the device (AUX port). Seconds = 0 : No Timeout.
        /// </summary>
        /// <param name="seconds">The desired value of the power off timeout in seconds</param>
        void SetPowerOffTimeout(int seconds);

        /// <summary>
        /// Sets the accessory role to false enabling automatic detection of
        /// whether the device or the scanner will act as the USB accessory.
        /// </summary>
        void SetAutomaticAndroidRole();

        /// <summary>
        /// Sets the Android role to act as the accessory.
        /// </summary>
        void SetAccessoryAndroidRole();

        /// <summary>
        /// Sets the Android role to act as the device.
        /// </summary>
        void SetDeviceAndroidRole();

        /// <summary>
        /// Sets the power off enabled.
        /// </summary>
        /// <param name="enabled">true to enable power off timeout</param>
        void SetPowerOffEnabled(bool enabled);

        /// <summary>
        /// Sets the AOA switch timeout when scanner is connected to the device.
        /// </summary>
        /// <param name="ms">The amount of time in milliseconds.</param>
        void SetAOASwitchTimeout(int ms);

        /// <summary>
        /// Beeps the specified number of times with the corresponding volume.
        /// </summary>
        /// <param name="repetition">Desired beep repetition count</param>
        /// <param name="level">Desired beep audio level [0...2].</param>
        void Beep(int repetition, int level);

        /// <summary>
        /// Make a series of defined beeps for a good read.
        /// </summary>
        void GoodReadBeep();

        /// <summary>
        /// Make a series of defined beeps for a wrong read.
        /// </summary>
        void WarningBeep();

        /// <summary>
        /// Make a series of defined beeps for a double read.
        /// </summary>
        void DoubleReadBeep();

        /// <summary>
        /// Make a series of defined beeps for a task complete (read image event).
        /// </summary>
        void TaskCompletedBeep();

        /// <summary>
        /// Enable/disables the automatic beep.
        /// </summary>
        /// <param name="enabled">True to enable the automatic beep; false to disable the automatic beep.</param>
        void SetAutomaticBeep(bool enabled);

        /// <summary>
        /// Sets the trigger mode to presentation.
        /// The trigger mode property will be affected as well.
        /// </summary>
        void SetTriggerPresentationMode();

        /// <summary>
        /// Enables/disables the target decoding.
        /// </summary>
        /// <param name="enabled">True to enable the target decoding; false to disable the target decoding.</param>
        void SetTargetDecoding(bool enabled);

        /// <summary>
        /// Sets the centering window.
        /// </summary>
        /// <param name="centerX">CenterX reading window</param>
        /// <param name="centerY">CenterY reading window</param>
        /// <param name="sizeX">SizeX reading window</param>
        /// <param name="sizeY">SizeY reading window</param>
        void SetCenteringWindow(int centerX, int centerY, int sizeX, int sizeY);

        /// <summary>
        /// Sets the trigger mode to manual. In manual trigger mode, the TriggerMode property is set automatically.
        /// </summary>
        void SetTriggerManualMode();

        /// <summary>
        /// Sets the trigger mode to self mode. In manual trigger mode, the TriggerMode property is set automatically.
        /// Internally, it is the same mode as the presentation mode, with a setting of 0 (zero) for the close range suppression, 
        /// but self mode doesn't go into sleep mode.
        /// </summary>
        void SetTriggerSelfMode();

        /// <summary>
        /// Disables grip and trigger button when not on charger.
        /// </summary>
        void DisableGripTriggerButton();

        /// <summary>
        /// Enables grip and trigger button when not on charger.
        /// </summary>
        void EnableGripTriggerButton();

        /// <summary>
        /// Asks the device to update BatteryDeviceLevel.
        /// It makes a trip to the scanner so it may take time to be updated.
        /// </summary>
        void GetBatteryDeviceLevel();

        /// <summary>
        /// Determines whether scanner is seated on charger.
        /// </summary>
        /// <returns>
        /// <c>true</c> if scanner is seated on charger; otherwise, <c>false</c>.
        /// </returns>
        bool IsScannerOnCharger();

        /// <summary>
        /// Sets the symbology status (active/inactive) indicated by the supplied symbology type.
        /// This method can activate or deactivate many symbologies all at once depending
        /// on the implementation of device.
        /// </summary>
        /// <param name="symbologyType">The symbology type (see SymbologyType.cs)</param>
        /// <param name="enabled">True if the symbology is to be activated.</param>
        void SetSymbologyTypeEnabled(string symbologyType, bool enabled);

        /// <summary>
        /// Enables the image transfert.
        /// </summary>
        void EnableImageTransfert();

        /// <summary>
        /// Disables the image transfert.
        /// </summary>
        void DisableImageTransfert();

        /// <summary>
        /// Releases the resources acquired by the interface, including disconnecting
        /// from the device. This method makes sure to unsubscribe from all events.
        /// This method should be called whenever you want to ensure that the device
        /// gets disconnected.
        /// </summary>
        void Release();

        /// <summary>
        /// Sets the decoder effort used in acquisition for both camera and device.
        /// Lower effort improves performance. Both parameters must be set to match.
        /// Default of 49. Recommended 45..55 domain.
        /// </summary>
        /// <param name="value">The effort value [32...212]</param>
        void SetDecoderEffort(byte value);

        /// <summary>
        /// In scanner mode, sets the acquisition timeout.
        /// In camera mode, this controls the decoder behavior.
        /// 0 is for continuous acquisition; applicable to manual (camera) trigger device mode only.
        /// </summary>
        /// <param name="value">The timeout value (0, 50, 100, ... 750, 800, ..., 2000, ..., 4000)</param>
        void SetDecoderMaxScanTimeout(byte value);

        /// <summary>
        /// Sets the zoom in percentages (0 to 100), 30 & 50 are suggested default values.
        /// </summary>
        /// <param name="value1">The red zoom value</param>
        /// <param name="value2">The green zoom value</param>
        void SetCameraZoomLevels(int value1, int value2);

        /// <summary>
        /// Sets the overlay code line color for capture composite codes.
        /// </summary>
        /// <param name="color">The overlay code color</param>
        void SetCameraOverlayCodeLineColor(Color color);

        /// <summary>
        /// In camera mode, this function allows the controller to specify the reticle based on the symbology.
        /// In the symbologyType string, use SymbologyType.DEFAULT to set the default reticle size,
        /// that is the one that applies to all symbologies that are not specifically set by a call to this.
        /// </summary>
        /// <param name="symbologyType">The symbology type (see: SymbologyType.cs).</param>
        /// <param name="rect">The reticle provided as a Rectangle,
        /// where the coordinates of the scanning rectangle are expressed in cm (deciminute).</param>
        void SetCameraScanningRectangle(string symbologyType, Rect rect);

        /// <summary>
        /// Enables or disables the custom overlay functionality.
        /// </summary>
        /// <param name="enabled">True if the symbology is to be activated.</param>
        void SetCameraCustomOverlay(bool enabled);

        /// <summary>
        /// Disables all the symbologies.
        /// </summary>
        void DisableAllSymbologies();

        /// <summary>
        /// Output user event control byte 0xF5.
        /// </summary>
        /// <param name="eventNumber">Event number (e1-e7)</param>
        void OutputUserEvent(byte eventNumber);

        /// <summary>
        /// Sets Region of Interest. Must be called after device initialization and on fly on event loop. Example : oncreate event
        /// </summary>
        /// <param name="left">Left Coordinate Camera percent</param>
        /// <param name="right">Right Coordinate Camera Percent</param>
        /// <param name="top">Top Coordinate Camera Percent</param>
        /// <param name="bottom">Bottom Coordinate Camera Percent</param>
        void SetROI(int left,int right,int top,int bottom);
    }

    /// <summary>
    /// Since InterfaceDW can support both MXDX and CameoDevice, it is necessary
    /// to define the type of this device, especially by way of its extended methods.
    /// </summary>
    internal enum MXDeviceType
    {
        /// <summary>
        /// Selects which implementation InitDevice sets up. The barcode manager uses Memor10.
        /// </summary>
        MXDevice,
        /// <summary>
        /// Camera-based reading, as opposed to a dedicated scan engine.
        /// </summary>
        CameraDevice,
        /// <summary>
        /// DataMan readers. Some properties, such as SerialNumber and Temperature, work only with
        /// this type.
        /// </summary>
        DatamanDevice,
        /// <summary>
        /// RFID handheld reader type.
        /// </summary>
        Zebra_RFD2000,
        /// <summary>
        /// Datalogic handheld with a built-in reader. It is the value used by
        /// DataLogicScannerManager.
        /// </summary>
        Memor10
    }

    /// <summary>
    /// Scanner trigger modes enumerration.
    /// </summary>
    internal enum MXTriggerModes
    {
        /// <summary>
        /// The scan starts only on a trigger press or a StartScanning call.
        /// </summary>
        Manual = 0,
        /// <summary>
        /// The reader scans codes presented to it without a trigger press.
        /// </summary>
        Presentation = 1,
        /// <summary>
        /// Behaves like presentation mode with close range suppression at zero, but does not enter
        /// sleep mode.
        /// </summary>
        Self = 2
    }

    /// <summary>
    /// The results list can hold several reads from one callback. The finished flag is true when
    /// the reading session is complete.
    /// </summary>
    internal delegate void ResultsHandler(IReaderDevice m, List<MXDeviceReadResult> results, bool finished);
    
    /// <summary>
    /// The result is true when the settings were saved. The message then stays empty, and holds the
    /// failure details otherwise.
    /// </summary>
    internal delegate void SaveSettingsHandler(IReaderDevice m, bool result, string errorMessage);
    
    /// <summary>
    /// Receives the device serial number once the device has reported it.
    /// </summary>
    internal delegate void SerialNumberHandler(IReaderDevice m, string serial);
    
    /// <summary>
    /// Receives an error message raised by the trigger. DataLogicScannerManager only logs it.
    /// </summary>
    internal delegate void TriggerErrorHandler(IReaderDevice m, string errorMessage);
}
