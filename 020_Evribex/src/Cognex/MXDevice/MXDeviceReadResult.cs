/*
 * Holds one read from the reader and splits the raw ScannedCode into parts on demand. Each
 * property strips line feeds (10) and carriage returns (13), then splits on tab (9): field 0 is
 * the code, field 1 the module size, field 2 a symbology identifier and field 3 a symbology name.
 * Nothing is cached, so every property re-parses ScannedCode on each access and reflects its
 * current value. A null or empty ScannedCode is returned unchanged by every derived property.
 */
using System;
using System.Linq;
using Android.Graphics;

namespace Evribex.Cognex.MXDevice
{
	class MXDeviceReadResult
	{

		public bool IsGoodRead;
		public Bitmap ImageCode;
		public string SVGData;
		public string Symbology;
        public string ScannedCode;


        /// <summary>
        /// Builds the code with the "]d2" prefix when present. Char 29 (GS), and any literal
        /// "&lt;GS&gt;", become "]", while NUL and spaces are removed. Example: "ABC\x1D1
        /// 23\t0.33\t]d2\tDATAMATRIX" gives "]d2ABC]123".
        /// </summary>
        public string InexpressCode2
        {

            get
            {
                if (ScannedCode == null || ScannedCode is "")
                {
                    return ScannedCode;
                }

                string[] readcodeArray;
                // Only element 0 is used below, so any tab-separated fields after the code are
                // dropped here.
                readcodeArray = ScannedCode.Replace(Convert.ToChar(10).ToString(), "").Replace(Convert.ToChar(13).ToString(), "").Split(Convert.ToChar(9));
                // SymbologyIdentifier is non-null here because ScannedCode was already checked. It
                // adds "" unless field 2 is exactly "]d2".
                return this.SymbologyIdentifier + readcodeArray[0].Replace(Convert.ToChar(10).ToString(), "").Replace(Convert.ToChar(13).ToString(), "").Replace(Convert.ToChar(29).ToString(), "]").Replace("\x0000", "").Replace(" ", "").Replace("<GS>", "]");
            }
        }
        /// <summary>
        /// Same code as RawCode, but GS is shown as the text "&lt;0x1D&gt;" and NUL characters are
        /// removed. Example: "ABC\x1D123\t..." gives "ABC&lt;0x1D&gt;123".
        /// </summary>
        public string HumanReadableCode
        {
            get
            {
                if (ScannedCode == null || ScannedCode is "")
                {
                    return ScannedCode;
                }
                string[] readcodeArray;
                readcodeArray = ScannedCode.Replace(Convert.ToChar(10).ToString(), "").Replace(Convert.ToChar(13).ToString(), "").Split(Convert.ToChar(9));
                return readcodeArray[0].Replace(Convert.ToChar(10).ToString(),"").Replace(Convert.ToChar(13).ToString(), "").Replace(Convert.ToChar(29).ToString(),"<0x1D>").Replace("\x0000","");
            }
        }
        /// <summary>
        /// Field 0 with CR and LF removed and control characters kept. Input without any tab
        /// returns the whole cleaned string.
        /// </summary>
        public string RawCode
        {
            get
            {
                if (ScannedCode == null || ScannedCode is "")
                {
                    return ScannedCode;
                }
                string[] readcodeArray;
                readcodeArray = ScannedCode.Replace(Convert.ToChar(10).ToString(), "").Replace(Convert.ToChar(13).ToString(), "").Split(Convert.ToChar(9));
                return readcodeArray[0];
            }
        }
        public string ModuleSize
        {
            get
            {
                if (ScannedCode == null || ScannedCode is "")
                {
                    return ScannedCode;
                }
                string[] readcodeArray;
                readcodeArray = ScannedCode.Replace(Convert.ToChar(10).ToString(), "").Replace(Convert.ToChar(13).ToString(), "").Split(Convert.ToChar(9));
                // Returns "" rather than failing when no tab follows the code.
                if (readcodeArray.Count() > 1)
                {
                    return readcodeArray[1];
                }
                return "";
            }
        }
        public string SymbologyIdentifier
        {
            get
            {
                if (ScannedCode == null || ScannedCode is "")
                {
                    return ScannedCode;
                }
                string[] readcodeArray;
                readcodeArray = ScannedCode.Replace(Convert.ToChar(10).ToString(), "").Replace(Convert.ToChar(13).ToString(), "").Split(Convert.ToChar(9));
                // Fewer than three fields means no identifier; returns "".
                if (readcodeArray.Count() < 3)
                {
                    return "";
                }
                // Only "]d2" passes. Any other identifier, for example "]Q1", yields "" so that
                // InexpressCode2 adds no prefix.
                if (readcodeArray[2] != "]d2")
                {
                    return "";
                }
                return readcodeArray[2];
            }
        }
        public string SymbologyName
        {
            get
            {
                if (ScannedCode == null || ScannedCode is "")
                {
                    return ScannedCode;
                }
                string[] readcodeArray;
                readcodeArray = ScannedCode.Replace(Convert.ToChar(10).ToString(), "").Replace(Convert.ToChar(13).ToString(), "").Split(Convert.ToChar(9));
                // The name is the fourth tab field. With "ABC\t0.33\t]d2\tDATAMATRIX" this returns
                // "DATAMATRIX".
                if (readcodeArray.Count() < 4)
                {
                    return "";
                }
                return readcodeArray[3];
                
            }
        }
        
    }
}
