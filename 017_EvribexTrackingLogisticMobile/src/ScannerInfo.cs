/*
 * Builds the set of scan engines the app offers on the current device, keyed by ScannerType and
 * paired with a localized display name. On Android the choice rests on a device-type string made
 * from the manufacturer and model, which is searched case-insensitively for known manufacturer
 * names, and each match adds that maker's engines. iOS always gets a fixed three-engine set, and
 * any other platform gets an empty dictionary. IsZebraDevice uses the same name search.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class ScannerInfo : IScannerInfo
    {
        /// <summary>
        /// Holds the same four names as the constants below, so a device whose type string contains
        /// any of them skips the generic Cognex engines and gets only its own maker's engines.
        /// </summary>
        private readonly string[] _cognexExcludedEnvironments = new string[] { "Zebra", "Honeywell", "Datalogic", "Urovo" };
        private const string ZEBRA_SCANNER_TYPE = "Zebra";
        private const string HONEYWELL_SCANNER_TYPE = "Honeywell";
        private const string DATALOGIC_SCANNER_TYPE = "Datalogic";
        private const string UROVO_SCANNER_TYPE = "Urovo";

        /// <summary>
        /// Method returns sacn engine available for current device.
        /// </summary>
        /// <returns></returns>
        public Dictionary<ScannerType, string> GetAvailableScanEngines()
        {
            if (Device.RuntimePlatform == "Android")
            {
                var availableScannerEngines = new Dictionary<ScannerType, string>();

                // Computed once per call, so every manufacturer check below tests the same string.
                var deviceType = GetDeviceType();
                // IndexOf is a substring search, so a type such as "ZEBRA TC52" still counts as
                // Zebra here and in the checks that follow.
                if (_cognexExcludedEnvironments.All(ev => deviceType.IndexOf(ev, StringComparison.OrdinalIgnoreCase) < 0))
                {
                    // Cognex should be added only in case if no supported other manufacture SDKs exist.
                    availableScannerEngines.Add(ScannerType.DroidCognexSDKManateeWorks, Properties.Resources.ScannerEngine_DroidCognexSDKManateeWorks);
                    availableScannerEngines.Add(ScannerType.DroidCognexSDKMXDevice, Properties.Resources.ScannerEngine_DroidCognexSDKMXDevice);
                    availableScannerEngines.Add(ScannerType.DroidZebraSDKDPM, Properties.Resources.ScannerEngine_DroidCognexSDKDataman);
                }

                // These checks are independent rather than else-if, so a type string naming two
                // makers would collect both makers' engines.
                if (deviceType.IndexOf(ZEBRA_SCANNER_TYPE, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    availableScannerEngines.Add(ScannerType.DroidZebraDataWedgeImager, Properties.Resources.ScannerEngine_DroidZebraDataWedgeImager);
                    availableScannerEngines.Add(ScannerType.DroidZebraDataWedgeCamera, Properties.Resources.ScannerEngine_DroidZebraDataWedgeCamera);
                    availableScannerEngines.Add(ScannerType.DroidZebraDataWedgeRing, Properties.Resources.ScannerEngine_DroidZebraDataWedgeRing);
                    availableScannerEngines.Add(ScannerType.DroidZebraRFD2000, Properties.Resources.ScannerEngine_DroidZebraRFD2000);
                }

                if (deviceType.IndexOf(DATALOGIC_SCANNER_TYPE, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    availableScannerEngines.Add(ScannerType.DroidDatalogicImager, Properties.Resources.ScannerEngine_DroidDatalogicImager);
                }

                if (deviceType.IndexOf(UROVO_SCANNER_TYPE, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    availableScannerEngines.Add(ScannerType.DroidUrovoSdk, Properties.Resources.ScannerEngine_UrovoImager);
                    // Dictionary.Add throws on a duplicate key; this key does not clash because a
                    // Urovo match also skips the generic Cognex block above.
                    availableScannerEngines.Add(ScannerType.DroidCognexSDKManateeWorks, Properties.Resources.ScannerEngine_DroidCognexSDKManateeWorks);
                }

                if (deviceType.IndexOf(HONEYWELL_SCANNER_TYPE, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    availableScannerEngines.Add(ScannerType.DroidHoneywellImager, Properties.Resources.ScannerEngine_HoneywellImager);
                    availableScannerEngines.Add(ScannerType.DroidHoneywellIntermec, Properties.Resources.ScannerEngine_HoneywellRingScanner);
                }

                //Manatee Cognex  should be added by default in case if no supported other manufacture SDKs exist.
                if (!availableScannerEngines.Any())
                {
                    availableScannerEngines.Add(ScannerType.DroidCognexSDKManateeWorks, Properties.Resources.ScannerEngine_DroidCognexSDKManateeWorks);
                }

                return availableScannerEngines;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                // Returned whatever the device model is; no manufacturer test applies on iOS.
                return new Dictionary<ScannerType, string>
                {
                    { ScannerType.DroidCognexSDKManateeWorks, Properties.Resources.ScannerEngine_iOSManateeWorks },
                    { ScannerType.DroidCognexSDKMXDevice, Properties.Resources.ScannerEngine_DroidCognexSDKMXDevice },
                    { ScannerType.IOSScanditSDK, Properties.Resources.ScannerEngine_DroidScandit }
                };
            }

            // Callers on other platforms get no engines rather than null.
            return new Dictionary<ScannerType, string>();
        }

        /// <summary>
        /// Determins if device is Zebra device
        /// </summary>
        public bool IsZebraDevice
        {
            get
            {
                // Rebuilds the device type on every read and does not check the platform.
                if (GetDeviceType().IndexOf(ZEBRA_SCANNER_TYPE, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }

                return false;
            }
        }

        private string GetDeviceType()
        {
            var manufature = DeviceInfo.Manufacturer;
            var model = DeviceInfo.Model;

            // Avoids repeating the maker: manufacturer "Zebra" with model "TC52" gives "Zebra
            // TC52", while model "Zebra TC52" is returned as is. The prefix test is
            // case-sensitive, so model "ZEBRA TC52" would become "Zebra ZEBRA TC52".
            if (!model.StartsWith(manufature))
            {
                return $"{manufature} {model}";
            }

            return model;
        }
    }
}
