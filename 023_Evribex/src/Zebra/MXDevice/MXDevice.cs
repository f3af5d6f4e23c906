/*
 * Holds the settings for setting up a scanning device and the result of one read. The result keeps
 * the raw ScannedCode and derives every other view from it on each access. CR and LF are stripped,
 * and the text is split on tabs: field 0 is the code, field 1 the module size, field 2 the
 * symbology identifier and field 3 the symbology name. Every derived property returns ScannedCode
 * unchanged when it is null or empty.
 */
using System;
using System.Linq;
using Android.App;
using Android.Views;

namespace Evribex.Zebra.MXDevice
{
    public class MXDeviceInitSettings
    {
        public string SDKLicense = "";
        public string DeviceIPAddress = "";
        public int RFID_AntennaPower = -1;
        public int DoubleReadTimeout = 5;
        public string CodeRegexpFilter = ".*";
        public bool UseEPCDecoder = true;

        public MXDeviceType DeviceType;
        public Activity DeviceActivity;
        public bool AutobatteryOptimization;
        public ViewGroup DevicePreviewViewGroup;
    }

    internal class MXDeviceReadResult
    {
        public bool IsGoodRead;
        public Android.Graphics.Bitmap ImageCode;
        public string SVGData;

        public string Symbology;
        public string ScannedCode;

        /// <summary>
        /// Code with group-separators replaced by ] and the symbology identifier as prefix.
        /// </summary>
        public string InexpressCode2
        {
            get
            {
                if (ScannedCode == null || ScannedCode == "")
                {
                    return ScannedCode;
                }

                // For example, "A\x1DB C\t5\t]d2" splits into "A\x1DB C", "5" and "]d2".
                string[] left = ScannedCode.Replace(Convert.ToChar((byte)10).ToString(), "").Replace(Convert.ToChar((byte)13).ToString(), "").Split(Convert.ToChar((byte)9));
                // Continuing the example, the identifier "]d2" is prefixed, the GS becomes "]" and
                // the space is dropped, giving "]d2A]BC". Literal "<GS>" text also becomes "]",
                // and NULs are removed.
                return SymbologyIdentifier + left[0].Replace(Convert.ToChar((byte)10).ToString(), "").Replace(Convert.ToChar((byte)13).ToString(), "").Replace(Convert.ToChar((byte)29).ToString(), "]").Replace("\0", "").Replace(" ", "").Replace("<GS>", "]");
            }
        }

        /// <summary>
        /// Group-Séparator 0x1d replaced with <0x1D> as a result. group-separator is not a printable char and need replacement for human readable presentation.
        /// </summary>
        public string HumanReadableCode
        {
            get
            {
                if (ScannedCode == null || ScannedCode == "")
                {
                    return ScannedCode;
                }

                //not elegant, but effective
                string[] left = ScannedCode.Replace(Convert.ToChar((byte)10).ToString(), "").Replace(Convert.ToChar((byte)13).ToString(), "").Split(Convert.ToChar(9));
                // Unlike InexpressCode2, spaces are kept here and no identifier prefix is added,
                // so the example gives "A<0x1D>B C".
                return left[0].Replace(Convert.ToChar((byte)10).ToString(), "").Replace(Convert.ToChar((byte)13).ToString(), "").Replace(Convert.ToChar((byte)29).ToString(), "<0x1D>").Replace("\0", "");
            }
        }

        /// <summary>
        /// First tab-separated field of the scanned code without line breaks; group-separators are kept.
        /// </summary>
        public string RawCode
        {
            get
            {
                if (ScannedCode == null || ScannedCode == "")
                {
                    return ScannedCode;
                }
                
                //not elegant, but effective
                string[] left = ScannedCode.Replace(Convert.ToChar((byte)10).ToString(), "").Replace(Convert.ToChar((byte)13).ToString(), "").Split(Convert.ToChar(9));
                // Group separators, spaces and NULs are left in place.
                return left[0];
            }
        }

        public string ModuleSize
        {
            get
            {
                if (ScannedCode == null || ScannedCode == "")
                {
                    return ScannedCode;
                }
                string[] left = ScannedCode.Replace(Convert.ToChar((byte)10).ToString(), "").Replace(Convert.ToChar((byte)13).ToString(), "").Split(Convert.ToChar(9));
                // With no tab in the code, there is no module size field and the result is "".
                if (left.Count() <= 1)
                {
                    return "";
                }
                return left[1];
            }
        }

        public string SymbologyIdentifier
        {
            get
            {
                if (ScannedCode == null || ScannedCode == "")
                {
                    return ScannedCode;
                }
                string[] left = ScannedCode.Replace(Convert.ToChar((byte)10).ToString(), "").Replace(Convert.ToChar((byte)13).ToString(), "").Split(Convert.ToChar(9));
                if (left.Count() < 3)
                {
                    return "";
                }
                // Only the identifier "]d2" is reported; any other value in field 2 gives "", so
                // InexpressCode2 then has no prefix.
                if (left[2] != "]d2")
                {
                    return "";
                }
                return left[2];
            }
        }

        public string SymbologyName
        {
            get
            {
                if (ScannedCode == null || ScannedCode == "")
                {
                    return ScannedCode;
                }
                string[] left = ScannedCode.Replace(Convert.ToChar((byte)10).ToString(), "").Replace(Convert.ToChar((byte)13).ToString(), "").Split(Convert.ToChar(9));
                // The name is the fourth tab field, so fewer than three tabs give "".
                if (left.Count() < 4)
                {
                    return "";
                }
                return left[3];
            }
        }
    }
}
