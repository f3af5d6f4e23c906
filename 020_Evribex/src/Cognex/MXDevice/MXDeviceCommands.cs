namespace Evribex.Cognex.MXDevice
{
	//Command strings to control and read a MX Device RFID ( not the only adaptable to every device )
	// DMCC commands based on MXDM_7400_Factory_Default_Install_Guide-01

	public static class MXDeviceCommands
	{
	


        /// <summary>
        /// Unlike the other constants, this value is just its own name, not a "GET" or "SET"
        /// command text. The "SET" commands below that end in a setting name, without a trailing
        /// number or ON/OFF, carry no value, so the caller has to append one. Those that end in a
        /// digit or ON/OFF are complete commands as they stand. The trigger, Android role and
        /// result encoding commands pick a mode by the number after the setting name, such as "SET
        /// TRIGGER.TYPE 5" for continuous and "SET TRIGGER.TYPE 2" for manual.
        /// </summary>
        public static readonly string DMCC_LOAD_CONFIGURATION = "DMCC_LOAD_CONFIGURATION";

		/// <summary>
		/// Command used for upgrading the firmware on the MX Device.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_UPGRADE_FIRMWARE = "DMCC_UPGRADE_FIRMWARE";

		/// <summary>
		/// Command used to return the current firmware version.
		/// Response: "FIRMWARE-VER " + firmware version.
		/// </summary>
		public static readonly string DMCC_GET_FIRMWARE_VERSION = "GET DEVICE.FIRMWARE-VER";

		/// <summary>
		/// Command used to turn on power for external accessories.
		/// Response: "POWER.EXTERNAL" + (ON, OFF or LOWBATT).
		/// </summary>
		public static readonly string DMCC_GET_POWER_EXTERNAL = "GET POWER.EXTERNAL";

		/// <summary>
		/// Command used to configure the power off timeout in seconds.
		/// Use a value of 0 to disable.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_POWEROFF_TIMEOUT = "SET POWER.POWEROFF-TIMEOUT";

		/// <summary>
		/// Command used to enable power off while in USB-dock disconnected state.
		/// One of three poweroff commands which can be used, only the last one used takes effect.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_POWEROFF_DISABLE_ON = "SET POWER.POWEROFF-DISABLE";

		/// <summary>
		/// Command used to enable Android accessory connections (over MUX or USB cable).
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_AUTOMATIC_ANDROID_ROLE = "SET ANDROID.ROLE 0";

		/// <summary>
		/// Command can be used to disable the serial communications
		/// server that is required for the Windows and Linux driver clients.
		/// Response: None
		/// </summary>
		public static readonly string DMCC_SET_ACCESSORY_ANDROID_ROLE = "SET ANDROID.ROLE 2";

        /// <summary> 
		/// Command used to enables the  serial communications
		/// Response: None.
		/// </summary>
        public static readonly string DMCC_SET_DEVICE_ANDROID_ROLE = "SET ANDROID.ROLE 1";
        
        /// <summary>
		/// Command used to return the battery charge percentage.
		/// Response: = "BATTERY.CHARGE " + battery charge percent [0-100].
		/// </summary>
		public static readonly string DMCC_GET_BATTERY_CHARGE = "GET BATTERY.CHARGE";

		/// <summary>
		/// Command used to set accessory timeout to 120 seconds.
		/// Use a value of 0 to disable.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_AOA_SWITCH_TIMEOUT = "SET ANDROID.AOA-SWITCH-TIMEOUT";

		/// <summary>
		/// Command used to set the trigger mode to continuous.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_TRIGGER_MODE_CONTINUOUS = "SET TRIGGER.TYPE 5";

		/// <summary>
		/// Command used to set the trigger mode to automatic.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_TRIGGER_MODE_PRESENTATION = "SET TRIGGER.TYPE 1";

		/// <summary>
		/// Command used to set the trigger mode to self-trigger.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_TRIGGER_MODE_SELF = "SET TRIGGER.TYPE 4";

		/// <summary>
		/// Command used to set the trigger mode to manual.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_TRIGGER_MODE_MANUAL = "SET TRIGGER.TYPE 2";

		/// <summary>
		/// Command used to disable the MX device beeper.
		/// Response: "BEEPER.ENABLED OFF".
		/// </summary>
		public static readonly string DMCC_SET_BEEPER_OFF = "SET BEEPER.ENABLED OFF";

		/// <summary>
		/// Command used to enable the MX device beeper.
		/// Response: "BEEPER.ENABLED ON".
		/// </summary>
		public static readonly string DMCC_SET_BEEPER_ON = "SET BEEPER.ENABLED ON";

		/// <summary>
		/// Command used for retrieving the serial number connected to the device.
		/// Response: GET DEVICE.SERIAL-NUMBER + serial number.
		/// </summary>
		public static readonly string DMCC_GET_DEVICE_SERIAL_NUMBER = "GET DEVICE.SERIAL-NUMBER";

		/// <summary>
		/// Command used for enabling targeted decoding.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_TARGET_DECODING = "SET DECODER.TARGET-DECODING";

		/// <summary>
		/// Command used for enabling automatic centering - the reader will determine which decodable code
		/// is closest to the center of the image and decode that one.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_USE_CENTERING = "SET DECODER.USE-CENTERING";

		/// <summary>
		/// Command used to configure centering window size.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_CENTERING_WINDOW = "SET DECODER.CENTERING-WINDOW";

		/// <summary>
		/// Command used for enabling the good read beep.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_BEEP_GOOD = "SET BEEP.GOOD";

		/// <summary>
		/// Command used to disable hardware trigger hold to read.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_BUTTON_ACTION = "SET BUTTON.ACTION";

		/// <summary>
		/// Command used to configure decoder effort.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_DECODER_EFFORT = "SET DECODER.EFFORT";

		/// <summary>
		/// Command used to configure the maximum time (ms) that the reader will scan for a code before timing out.
		/// The default status for the timeout is disabled. Factory Default: 2000.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_DECODER_MAX_SCAN_TIMEOUT = "SET DECODER.MAX-SCAN-TIMEOUT";

		/// <summary>
		/// Command used to adjust the camera zoom
		/// </summary>
		public static readonly string DMCC_SET_CAMERA_ZOOM_PERCENT = "SET CAMERA.ZOOM-PERCENT";

		/// <summary>
		/// Command used for enabling the vibration good read.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_VIBRATION_GOOD = "SET VIBRATION.GOOD";

		/// <summary>
		/// Command used for enabling result encoding to display the result in ASCII as opposed to hex format.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_DATA_RESULT_ENCODING_ASCII = "SET DATA.RESULT-ENCODING 0";

		/// <summary>
		/// Command used for retrieving the MX device type.
		/// Response: GET DEVICE.TYPE + device type.
		/// </summary>
		public static readonly string DMCC_GET_DEVICE_TYPE = "GET DEVICE.TYPE";

		/// <summary>
		/// Command used for retrieving the readers temperature.
		/// Response: GET TEMPERATURE + %02.2f + (device temperature) + "C".
		/// </summary>
		public static readonly string DMCC_GET_TEMPERATURE = "GET TEMPERATURE";

		/// <summary>
		/// Command used to save all configuration setting to the (non-volatile memory on the MX device.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_CONFIG_SAVE = "CONFIG.SAVE";

		/// <summary>
		/// Command used to control exposure time of 2D camera in microseconds.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_CAMERA_EXPOSURE = "SET CAMERA.EXPOSURE-US";

		/// <summary>
		/// Command used to cause the DMCC server to inject a custom user event ($47…) into
		/// the COM port output stream. This could be used to trigger a direct action by our
		/// RFID tag communication utility if a barcode is decoded. Possible parameters would be: tagmem, or tagsel.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_OUTPUT_USER_EVENT = "OUTPUT.USER";

		/// <summary>
		/// Command used to return the current value of the RFID re-read timeout.
		/// Response: GET DECODER.REREAD.TIME" + (re-read time in ms)
		/// </summary>
		public static readonly string DMCC_GET_REREAD_TIMEOUT = "GET DECODER.REREAD-TIME";

		/// <summary>
		/// Command used to set the RFID re-read timeout. RFID tags will not be read a second time
		/// unless they have been out of the reader’s field of view for at least the number of milliseconds specified.
		/// Response: None.
		/// </summary>
		public static readonly string DMCC_SET_REREAD_TIMEOUT = "SET DECODER.REREAD-TIME";

		/// <summary>
		/// Command used to set the multi code delimitter to comma
		/// Response: None
		/// </summary>
		public static readonly string DMCC_SET_FORMAT_MULTICODE_DELIMITER_COMMA = "SET FORMAT.MULTICODE-DELIMITER 2";

		/// <summary>
		/// Command used to set a decoder region of interest or remove the restriction by setting null values on the parameters
		/// </summary>
		public static readonly string DMCC_SET_DECODER_ROI = "SET DECODER.ROI";
	}
}
