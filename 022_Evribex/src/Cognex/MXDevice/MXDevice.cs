/*
 * Holds the settings for bringing up a scanning device, turns one raw scan string into the forms
 * other code reads, and maps symbology names to Datalogic decoder values and to Dataman DMCC
 * command prefixes. MXDeviceInitSettings is a plain bag of fields with defaults.
 * MXDeviceReadResult stores only ScannedCode and recomputes every other view from it on each
 * property read: it strips CR and LF, then splits on tabs into code, module size, symbology
 * identifier and symbology name. Both SymbologyType lookups compare against its string constants,
 * so an unknown name yields null or an empty string.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Evribex.Cognex.MXDevice;
using Android.Graphics;
using Android.Views;
using Android.OS;
using Android.Widget;
using Xamarin.Forms;

namespace Evribex.Cognex.MXDevice
{   
    /// <summary>
    /// Settings passed in before a device is set up; every field is public and writable, and unset
    /// strings start as empty rather than null.
    /// </summary>
    internal class MXDeviceInitSettings
    {
        public MXDeviceType DeviceType;
        public string SDKLicense = "";
        public string DeviceIPAddress = "";
        public Activity DeviceActivity;
        public bool AutobatteryOptimization = false;
        public ViewGroup DevicePreviewViewGroup;
        /// <summary>
        /// Starts at -1; what a negative value means is decided by the code that reads this field.
        /// </summary>
        public int RFID_AntennaPower = -1;
        public int DoubleReadTimeout = 5;
        /// <summary>
        /// Read as a regular expression, the default matches every string, including an empty one,
        /// so by default no code is filtered out.
        /// </summary>
        public string CodeRegexpFilter = ".*";
        public bool UseEPCDecoder = true;
    }

    /// <summary>
    /// One scan result whose text views are all derived from ScannedCode, so changing ScannedCode
    /// changes every property below.
    /// </summary>
    internal class MXDeviceReadResult
    {
        public bool IsGoodRead = false;
        /// <summary>
        /// Builds a compact form: the identifier "]d2" (or nothing) followed by the first tab field
        /// with GS (ASCII 29) and literal "&lt;GS&gt;" turned into "]", and NUL and spaces removed.
        /// Example: "01 123\x1D10ABC\t12\t]d2\tDataMatrix\r\n" gives "]d201123]10ABC".
        /// </summary>
        public string InexpressCode2 {
            get {
                // Null or empty input is returned as is, so callers get null back for null rather
                // than an empty string; the same rule is used by every derived property.
                if (this.ScannedCode == null || this.ScannedCode == "")
                    return this.ScannedCode;
                return this.SymbologyIdentifier + this.ScannedCode.Replace(System.Convert.ToChar(10).ToString(), "").Replace(System.Convert.ToChar(13).ToString(), "").Split(System.Convert.ToChar(9))[0].Replace(System.Convert.ToChar(10).ToString(), "").Replace(System.Convert.ToChar(13).ToString(), "").Replace(System.Convert.ToChar(29).ToString(), "]").Replace("\0", "").Replace(" ", "").Replace("<GS>", "]");

            }
        }
        /// <summary>
        /// Keeps the first tab field but makes the group separator visible as the text
        /// "&lt;0x1D&gt;" and drops NUL characters; spaces are kept, unlike InexpressCode2.
        /// </summary>
        public string HumanReadableCode
        {
            get
            {
                if (this.ScannedCode == null || this.ScannedCode == "")
                    return this.ScannedCode;
                // LF and CR are removed before the split so that a trailing line break cannot end
                // up inside the last tab field.
                return this.ScannedCode.Replace(System.Convert.ToChar(10).ToString(), "").Replace(System.Convert.ToChar(13).ToString(), "").Split(System.Convert.ToChar(9))[0].Replace(System.Convert.ToChar(10).ToString(), "").Replace(System.Convert.ToChar(13).ToString(), "").Replace(System.Convert.ToChar(29).ToString(), "<0x1D>").Replace("\0", "");

            }
        }
        /// <summary>
        /// The first tab field with only CR and LF removed; GS and NUL characters stay in, so this
        /// is the form to use when the exact payload matters.
        /// </summary>
        public string RawCode
        {
            get
            {
                if (this.ScannedCode == null || this.ScannedCode == "")
                    return this.ScannedCode;
                return this.ScannedCode.Replace(System.Convert.ToChar(10).ToString(), "").Replace(System.Convert.ToChar(13).ToString(), "").Split(System.Convert.ToChar(9))[0];

            }
        }
        /// <summary>
        /// The second tab field, for example "12" from "ABC\t12"; a scan with no tab gives an empty
        /// string.
        /// </summary>
        public string ModuleSize
        {
            get
            {
                if (this.ScannedCode == null || this.ScannedCode == "")
                    return this.ScannedCode;
                var arr = this.ScannedCode.Replace(System.Convert.ToChar(10).ToString(), "").Replace(System.Convert.ToChar(13).ToString(), "").Split(System.Convert.ToChar(9));
                // Split always returns at least one element, so a count of one means there was no
                // tab and no second field.
                if (arr.Count()<=1) return "";
                return arr[1];
            }
        }

        /// <summary>
        /// The third tab field, but only when it is exactly "]d2"; any other identifier, or fewer
        /// than three fields, gives an empty string, which is why InexpressCode2 gets a prefix only
        /// for that one value.
        /// </summary>
        public string SymbologyIdentifier
        {
            get{

                if (this.ScannedCode == null || this.ScannedCode == "")
                    return this.ScannedCode;

                var arr = this.ScannedCode.Replace(System.Convert.ToChar(10).ToString(), "").Replace(System.Convert.ToChar(13).ToString(), "").Split(System.Convert.ToChar(9));

                if (arr.Count()<3) return "";
                if (arr[2] != "]d2") return "";
                return arr[2];
            }
        }
        /// <summary>
        /// The fourth tab field, for example "DataMatrix" from "A\t12\t]d2\tDataMatrix"; fewer than
        /// four fields gives an empty string.
        /// </summary>
        public string SymbologyName
        {
            get
            {
                if (this.ScannedCode == null || this.ScannedCode == "")
                    return this.ScannedCode;

                var arr = this.ScannedCode.Replace(System.Convert.ToChar(10).ToString(), "").Replace(System.Convert.ToChar(13).ToString(), "").Split(System.Convert.ToChar(9));

                if (arr.Count() < 4) return "";
                return arr[3];
            }
        }

        public Bitmap ImageCode;
        public string SVGData;
        public string Symbology;
        /// <summary>
        /// The raw text as delivered, expected as tab-separated code, module size, identifier and
        /// name, possibly ending in CR and LF.
        /// </summary>
        public string ScannedCode;


    }

    // translates a symbology type to the Datalogic Memor type and to a Dataman DMCC command
    static class SymbologyType
    {
        public readonly static string FOUR_STATE_UPU = "FOUR_STATE_UPU";
        public readonly static string QR = "QR";
        public readonly static string POSTNET = "POSTNET";
        public readonly static string PLANET = "PLANET";
        public readonly static string PHARMACODE = "PHARMACODE";
        public readonly static string PDF417 = "PDF417";
        public readonly static string OCR = "OCR";
        public readonly static string MSI = "MSI";
        public readonly static string MICROPDF417 = "MICROPDF417";
        public readonly static string MAXICODE = "MAXICODE";
        public readonly static string I2O25 = "I2O5";
        public readonly static string UPC_EAN = "UPC_EAN";
        public readonly static string FOUR_STATE_RMC = "FOUR_STATE_RMC";
        public readonly static string FOUR_STATE_JAP = "FOUR_STATE_JAP";
        public readonly static string FOUR_STATE_IMB = "FOUR_STATE_IMB";
        public readonly static string RPC = "RPC";
        public readonly static string EAN_UCC = "EAN_UCC";
        public readonly static string DOTCODE = "DOTCODE";
        public readonly static string DATAMATRIX = "DATAMATRIX";
        public readonly static string DATABAR = "DATABAR";
        public readonly static string CODABAR = "CODABAR";
        public readonly static string C93 = "C93";
        public readonly static string C39_CONVERT_TO_C32 = "C39_CONVERT_TO_C32";
        public readonly static string C39 = "C39";
        public readonly static string C25 = "C25";
        public readonly static string C11 = "C11";
        public readonly static string C128 = "C128";
        public readonly static string AZTECCODE = "AZTECCODE";
        public readonly static string VERICODE = "VERICODE";
        public readonly static string FOUR_STATE_AUS = "FOUR_STATE_AUS";

        /// <summary>
        /// Checks the name against each constant in turn and returns the first match. C# string ==
        /// compares values, so any equal string matches, not just these fields.
        /// </summary>
        public static Com.Datalogic.Decode.Symbology SymbologyTypeToMemor(string symbologyType)
        {

            // FOUR_STATE_UPU, FOUR_STATE_RMC and FOUR_STATE_IMB all map to the same Postal4state
            // value, so the decoder cannot tell them apart once mapped.
            if (symbologyType == SymbologyType.FOUR_STATE_UPU) return Com.Datalogic.Decode.Symbology.Postal4state;
            if (symbologyType == SymbologyType.QR) return Com.Datalogic.Decode.Symbology.Qrcode;
            if (symbologyType == SymbologyType.POSTNET) return Com.Datalogic.Decode.Symbology.PostalPostnet;
            if (symbologyType == SymbologyType.PLANET) return Com.Datalogic.Decode.Symbology.PostalPlanet;
            if (symbologyType == SymbologyType.PDF417) return Com.Datalogic.Decode.Symbology.Pdf417;
            if (symbologyType == SymbologyType.MSI) return Com.Datalogic.Decode.Symbology.Msi;
            if (symbologyType == SymbologyType.MICROPDF417) return Com.Datalogic.Decode.Symbology.Micropdf417;
            if (symbologyType == SymbologyType.MAXICODE) return Com.Datalogic.Decode.Symbology.Maxicode;
            if (symbologyType == SymbologyType.I2O25) return Com.Datalogic.Decode.Symbology.Interleaved25;
            // UPC_EAN and EAN_UCC both map to Upce.
            if (symbologyType == SymbologyType.UPC_EAN) return Com.Datalogic.Decode.Symbology.Upce;
            if (symbologyType == SymbologyType.FOUR_STATE_JAP) return Com.Datalogic.Decode.Symbology.PostalJapan;
            if (symbologyType == SymbologyType.FOUR_STATE_RMC) return Com.Datalogic.Decode.Symbology.Postal4state;
            if (symbologyType == SymbologyType.FOUR_STATE_IMB) return Com.Datalogic.Decode.Symbology.Postal4state;
            if (symbologyType == SymbologyType.EAN_UCC) return Com.Datalogic.Decode.Symbology.Upce;
            if (symbologyType == SymbologyType.DATAMATRIX) return Com.Datalogic.Decode.Symbology.Datamatrix;
            if (symbologyType == SymbologyType.CODABAR) return Com.Datalogic.Decode.Symbology.Codabar;
            if (symbologyType == SymbologyType.C93) return Com.Datalogic.Decode.Symbology.Code93;
            if (symbologyType == SymbologyType.C39) return Com.Datalogic.Decode.Symbology.Code39;
            if (symbologyType == SymbologyType.C39_CONVERT_TO_C32) return Com.Datalogic.Decode.Symbology.Code32;
            if (symbologyType == SymbologyType.DATABAR) return Com.Datalogic.Decode.Symbology.Gs114;
            if (symbologyType == SymbologyType.C128) return Com.Datalogic.Decode.Symbology.Code128;
            if (symbologyType == SymbologyType.AZTECCODE) return Com.Datalogic.Decode.Symbology.Aztec;
            if (symbologyType == SymbologyType.FOUR_STATE_AUS) return Com.Datalogic.Decode.Symbology.PostalAustralian;
            if (symbologyType == SymbologyType.DOTCODE) return Com.Datalogic.Decode.Symbology.Dotcode;


            // PHARMACODE, OCR, RPC, C25, C11, VERICODE, any other string and null all reach this
            // point, so callers must handle a null result.
            return null;
        }


        /// <summary>
        /// Returns only the command text up to the symbology name, such as "SET SYMBOL.QR"; any
        /// value after it has to be added by the caller. Unlike the Datalogic lookup, this one
        /// covers PHARMACODE, OCR, C25, C11 and VERICODE.
        /// </summary>
        public static string SymbologyTypeToDatamanDMCC(string symbologyType)
        {

            if (symbologyType == SymbologyType.FOUR_STATE_UPU) return "SET SYMBOL.4STATE-UPU";
            if (symbologyType == SymbologyType.QR) return "SET SYMBOL.QR";
            if (symbologyType == SymbologyType.POSTNET) return "SET SYMBOL.POSTNET";
            if (symbologyType == SymbologyType.PLANET) return "SET SYMBOL.PLANET";
            if (symbologyType == SymbologyType.PHARMACODE) return "SET SYMBOL.PHARMACODE";
            if (symbologyType == SymbologyType.PDF417) return "SET SYMBOL.PDF417";
            if (symbologyType == SymbologyType.OCR) return "SET SYMBOL.OCR";
            if (symbologyType == SymbologyType.MSI) return "SET SYMBOL.MSI";
            if (symbologyType == SymbologyType.MICROPDF417) return "SET SYMBOL.MICROPDF417";
            if (symbologyType == SymbologyType.MAXICODE) return "SET SYMBOL.MAXICODE";
            if (symbologyType == SymbologyType.I2O25) return "SET SYMBOL.I2O5";
            // The command names differ from the constant values, for example UPC_EAN becomes
            // UPC-EAN and FOUR_STATE_UPU becomes 4STATE-UPU, so the mapping cannot be built by
            // string concatenation.
            if (symbologyType == SymbologyType.UPC_EAN) return "SET SYMBOL.UPC-EAN";
            if (symbologyType == SymbologyType.FOUR_STATE_JAP) return "SET SYMBOL.4STATE-JAP";
            if (symbologyType == SymbologyType.FOUR_STATE_RMC) return "SET SYMBOL.4STATE-RMC";
            if (symbologyType == SymbologyType.FOUR_STATE_IMB) return "SET SYMBOL.4STATE-IMB";
            if (symbologyType == SymbologyType.EAN_UCC) return "SET SYMBOL.EAN-UCC";
            if (symbologyType == SymbologyType.DOTCODE) return "SET SYMBOL.DOTCODE";
            if (symbologyType == SymbologyType.DATAMATRIX) return "SET SYMBOL.DATAMATRIX";
            if (symbologyType == SymbologyType.DATABAR) return "SET SYMBOL.DATABAR";
            if (symbologyType == SymbologyType.CODABAR) return "SET SYMBOL.CODABAR";
            if (symbologyType == SymbologyType.C93) return "SET SYMBOL.C93";
            if (symbologyType == SymbologyType.C39_CONVERT_TO_C32) return "SET SYMBOL.C39-CONVERT-TO-C32";
            if (symbologyType == SymbologyType.C39) return "SET SYMBOL.C39";
            if (symbologyType == SymbologyType.C25) return "SET SYMBOL.C25";
            if (symbologyType == SymbologyType.C11) return "SET SYMBOL.C11";
            if (symbologyType == SymbologyType.C128) return "SET SYMBOL.C128";
            if (symbologyType == SymbologyType.AZTECCODE) return "SET SYMBOL.AZTECCODE";
            if (symbologyType == SymbologyType.VERICODE) return "SET SYMBOL.VERICODE";
            if (symbologyType == SymbologyType.FOUR_STATE_AUS) return "SET SYMBOL.4STATE-AUS";

            // RPC and any name not listed give an empty string rather than null, so callers should
            // check for empty before sending a command.
            return "";
        }

    }

}
