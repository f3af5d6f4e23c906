/*
 * Plain holder for device setup options, with defaults: empty license and address, -1 antenna
 * power, a five-second double-read timeout, a match-all regex filter and EPC decoding on.
 */
namespace Evribex.Cognex.MXDevice
{
    public class MXDeviceInitSettings
    {
        public string SDKLicense = "";
        public string DeviceIPAddress = "";
        public MXDeviceType DeviceType;
        public Android.App.Activity DeviceActivity;
        public bool AutobatteryOptimization;
        public int RFID_AntennaPower = -1;   // 50 maximum
        public int DoubleReadTimeout = 5; //seconds
        public string CodeRegexpFilter = ".*";
        public bool UseEPCDecoder = true;

        public Android.Views.ViewGroup DevicePreviewViewGroup;

    }
}
