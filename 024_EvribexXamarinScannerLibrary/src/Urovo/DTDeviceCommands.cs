/*
 * Holds the action names, key strings and setting values the scanner code shares, so every sender
 * and reader matches on one spelling.
 */
namespace Evribex.XamarinScannerLibrary.Urovo {

    public static class DTDeviceCommands {

        public const string ACTION_DECODE = "android.intent.ACTION_DECODE_DATA";
        public const string ACTION_DECODE_IMAGE_REQUEST = "action.scanner_capture_image";
        public const string ACTION_CAPTURE_IMAGE = "scanner_capture_image_result";

        /// <summary>
        /// Key names; changing a value breaks lookups by any code that uses the old string.
        /// </summary>
        public const string BARCODE_STRING_TAG = "barcode_string";
        public const string BARCODE_LENGTH_TAG = "length";
        public const string BARCODE_TYPE_TAG = "barcodeType";
        public const string DECODE_DATA_TAG = "barcode";
        public const string DECODE_ENABLE = "decode_enable";
        public const string DECODE_TRIGGER_MODE = "decode_trigger_mode";

        /// <summary>
        /// Allowed values for the setting keyed by DECODE_TRIGGER_MODE.
        /// </summary>
        public const string DECODE_TRIGGER_MODE_HOST = "HOST";
        public const string DECODE_TRIGGER_MODE_CONTINUOUS = "CONTINUOUS";
        public const string DECODE_TRIGGER_MODE_PAUSE = "PAUSE";

        /// <summary>
        /// Integer values for the setting keyed by DECODE_OUTPUT_MODE: 0 means intent, 1 means
        /// focus.
        /// </summary>
        public const int DECODE_OUTPUT_MODE_INTENT = 0;
        public const int DECODE_OUTPUT_MODE_FOCUS = 1;
        public const string DECODE_OUTPUT_MODE = "decode_output_mode";

        public const string DECODE_CAPTURE_IMAGE_KEY = "bitmapBytes";
        public const string DECODE_CAPTURE_IMAGE_SHOW = "scan_capture_image";
    }
}
