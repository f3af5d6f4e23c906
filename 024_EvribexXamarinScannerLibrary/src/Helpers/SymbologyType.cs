/*
 * Defines the library's own symbology names as strings and translates them into the Urovo SDK's
 * Symbology enum. The stored string values are what get compared, not the field names.
 */
using Android.Device.Scanner.Configuration;

namespace Evribex.XamarinScannerLibrary.Helpers
{
    public static class SymbologyType
    {
        public static readonly string QR = "QR";
        public static readonly string PDF417 = "PDF417";
        public static readonly string OCR = "OCR";
        public static readonly string MSI = "MSI";
        public static readonly string MICROPDF417 = "MICROPDF417";
        /// <summary>
        /// The stored value is "I2O5", not the field name. A caller reaches Interleaved25 only by
        /// passing this field or that exact text.
        /// </summary>
        public static readonly string I2O25 = "I2O5";
        public static readonly string UPC_EAN = "UPC_EAN";
        public static readonly string DOTCODE = "DOTCODE";
        public static readonly string DATAMATRIX = "DATAMATRIX";
        public static readonly string DATABAR = "DATABAR";
        public static readonly string CODABAR = "CODABAR";
        public static readonly string C93 = "C93";
        public static readonly string C39 = "C39";
        public static readonly string C25 = "C25";
        public static readonly string C11 = "C11";
        public static readonly string C128 = "C128";
        public static readonly string AZTECCODE = "AZTECCODE";
        public static readonly string EAN13 = "EAN13";

        /// <summary>
        /// Checks each name in turn with ordinal, case-sensitive string equality, and the first
        /// match wins. Unknown text, null, or a differently cased name such as "qr" returns
        /// Symbology.None. OCR and DATABAR also return None, so None does not tell an unsupported
        /// name from an unknown one.
        /// </summary>
        public static Symbology SymbologyTypeToUrovo(string symbologyType)
        {
            if (symbologyType == QR)
                return Symbology.Qrcode;
            if (symbologyType == PDF417)
                return Symbology.Pdf417;
            if (symbologyType == MSI)
                return Symbology.Msi;
            if (symbologyType == MICROPDF417)
                return Symbology.Micropdf417;
            if (symbologyType == I2O25)
                return Symbology.Interleaved25;
            if (symbologyType == OCR)
                return Symbology.None;
            // UPC_EAN resolves to the single Upce member.
            if (symbologyType == UPC_EAN)
                return Symbology.Upce;
            if (symbologyType == DOTCODE)
                return Symbology.Dotcode;
            if (symbologyType == DATAMATRIX)
                return Symbology.Datamatrix;
            if (symbologyType == DATABAR)
                return Symbology.None;
            if (symbologyType == CODABAR)
                return Symbology.Codabar;
            if (symbologyType == C93)
                return Symbology.Code93;
            if (symbologyType == C39)
                return Symbology.Code39;
            if (symbologyType == C25)
                return Symbology.Discrete25;
            if (symbologyType == C11)
                return Symbology.Code11;
            if (symbologyType == C128)
                return Symbology.Code128;
            if (symbologyType == AZTECCODE)
                return Symbology.Aztec;
            if (symbologyType == EAN13)
                return Symbology.Ean13;
            return Symbology.None;
        }
    }
}
