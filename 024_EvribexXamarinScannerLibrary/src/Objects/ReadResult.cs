/*
 * Holds one decode result and slices its ScannedCode text into fields. ScannedCode is treated as
 * tab-separated once line feeds and carriage returns are removed. Field 0 is the code, field 1 the
 * module size, field 2 a symbology identifier that is kept only when it equals "]d2", and field 3
 * the symbology name. Every accessor returns a null or empty ScannedCode unchanged, and a missing
 * later field yields an empty string.
 */
using System;
using System.Linq;
using Android.Graphics;

namespace Evribex.XamarinScannerLibrary.Objects
{
    internal class ReadResult
    {
        public bool IsGoodRead;
        public string SVGData;
        public string Symbology;
        public string ScannedCode;
        public Bitmap ImageCode;

        public string InexpressCode2 { get { return GetInexpressCode2(); } }

        /// <summary>
        /// Example: "AB\x1DC D\t5\t]d2" becomes "]d2AB]CD". The identifier is prefixed, the group
        /// separator and any literal "&lt;GS&gt;" become "]", and spaces and NUL characters are
        /// removed. Without "]d2" in field 2, nothing is prefixed.
        /// </summary>
        private string GetInexpressCode2()
        {
            if (ScannedCode == null || ScannedCode == "")
                return ScannedCode;

            string[] parts = ScannedCode.Replace("\n", "").Replace(Convert.ToChar(0x0D).ToString(), "").Split(Convert.ToChar(0x09));

            return SymbologyIdentifier + parts[0].Replace(Convert.ToChar(0x0A).ToString(), "").Replace(Convert.ToChar(0x0D).ToString(), "").Replace(Convert.ToChar(0x1D).ToString(), "]").Replace("\0", "").Replace(" ", "").Replace("<GS>", "]");
        }

        public string HumanReadableCode
        {
            get
            {
                if (ScannedCode == null || ScannedCode == "")
                    return ScannedCode;

                // Unlike InexpressCode2, this keeps spaces and shows the group separator as the
                // visible text "<0x1D>". For the example above it gives "AB<0x1D>C D".
                return ScannedCode.Replace(Convert.ToChar(0x0A).ToString(), "").Replace(Convert.ToChar(0x0D).ToString(), "").Split(Convert.ToChar(0x09))[0].Replace(Convert.ToChar(0x0A).ToString(), "").Replace(Convert.ToChar(0x0D).ToString(), "").Replace(Convert.ToChar(0x1D).ToString(), "<0x1D>").Replace("\0", "");
            }
        }

        public string RawCode
        {
            get
            {
                if (ScannedCode == null || ScannedCode == "")
                    return ScannedCode;

                // Returns field 0 with group separators and NUL characters left in place.
                return ScannedCode.Replace(Convert.ToChar(0x0A).ToString(), "").Replace(Convert.ToChar(0x0D).ToString(), "").Split(Convert.ToChar(0x09))[0];
            }
        }

        public string ModuleSize
        {
            get
            {
                if (ScannedCode == null || ScannedCode == "")
                    return ScannedCode;

                string[] parts = ScannedCode.Replace(Convert.ToChar(0x0A).ToString(), "").Replace(Convert.ToChar(0x0D).ToString(), "").Split(Convert.ToChar(0x09));
                if (parts.Count() <= 1)
                    return "";

                return parts[1];
            }
        }

        public string SymbologyIdentifier
        {
            get
            {
                if (ScannedCode == null || ScannedCode == "")
                    return ScannedCode;

                string[] parts = ScannedCode.Replace(Convert.ToChar(0x0A).ToString(), "").Replace(Convert.ToChar(0x0D).ToString(), "").Split(Convert.ToChar(0x09));
                if (parts.Count() < 3)
                    return "";

                // Any value other than exactly "]d2" is dropped, so InexpressCode2 then gets no
                // prefix.
                if (parts[2] != "]d2")
                    return "";

                return parts[2];
            }
        }

        public string SymbologyName
        {
            get
            {
                if (ScannedCode == null || ScannedCode == "")
                    return ScannedCode;

                string[] parts = ScannedCode.Replace(Convert.ToChar(0x0A).ToString(), "").Replace(Convert.ToChar(0x0D).ToString(), "").Split(Convert.ToChar(0x09));
                if (parts.Count() < 4)
                    return "";

                return parts[3];
            }
        }
    }
}
