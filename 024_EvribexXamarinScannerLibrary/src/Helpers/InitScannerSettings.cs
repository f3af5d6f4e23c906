/*
 * Carries the options a scanner needs when InitDevice is called. Each constructor sets DeviceType
 * and one related group: battery optimisation, an activity with a preview view and a license, or
 * an IP address. The remaining public fields keep their initial values until a caller assigns
 * them.
 */
using Android.App;
using Android.Views;

namespace Evribex.XamarinScannerLibrary.Helpers
{
    internal class InitScannerSettings
    {
        public Constants.ScannerTypes DeviceType;
        public string SDKLicense = "";
        public string DeviceIPAddress = "";
        public bool AutoBatteryOptimization;
        public Activity DeviceActivity;
        public ViewGroup DevicePreviewViewGroup;
        /// <summary>
        /// These four defaults stand unless set: -1, 5, the pattern ".*" that matches every code,
        /// and EPC decoding switched on.
        /// </summary>
        public int RFID_AntennaPower = -1;
        public int DoubleReadTimeout = 5;
        public string CodeRegexpFilter = ".*";
        public bool UseEPCDecoder = true;

        public InitScannerSettings(Constants.ScannerTypes deviceType)
        {
            this.DeviceType = deviceType;
        }
        public InitScannerSettings(Constants.ScannerTypes deviceType, bool autoBatteryOptimization)
        {
            this.DeviceType = deviceType;
            this.AutoBatteryOptimization = autoBatteryOptimization;
        }
        public InitScannerSettings(Constants.ScannerTypes deviceType, Activity deviceActivity, ViewGroup devicePreviewViewGroup, string sdkLicense)
        {
            this.DeviceType = deviceType;
            this.DeviceActivity = deviceActivity;
            this.DevicePreviewViewGroup = devicePreviewViewGroup;
            this.SDKLicense = sdkLicense;
        }
        public InitScannerSettings(Constants.ScannerTypes deviceType, string deviceIPAddress)
        {
            this.DeviceType = deviceType;
            this.DeviceIPAddress = deviceIPAddress;
        }
    }
}
