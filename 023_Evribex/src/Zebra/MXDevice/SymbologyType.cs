/*
 * Holds the symbology name strings passed to MXDevice when a decoder is switched on or off.
 * BaseRDScannerManager maps its CodeType values onto six of these names.
 */
namespace Evribex.Zebra.MXDevice
{
    internal static class SymbologyType
    {

        public static readonly string FOUR_STATE_UPU = "FOUR_STATE_UPU";
        public static readonly string QR = "QR";
        public static readonly string POSTNET = "POSTNET";
        public static readonly string PLANET = "PLANET";
        public static readonly string PHARMACODE = "PHARMACODE";
        public static readonly string PDF417 = "PDF417";
        public static readonly string OCR = "OCR";
        public static readonly string MSI = "MSI";
        public static readonly string MICROPDF417 = "MICROPDF417";
        public static readonly string MAXICODE = "MAXICODE";
        /// <summary>
        /// The value is "I2O5" and differs from the field name; this is the string sent for
        /// CodeType.ITF.
        /// </summary>
        public static readonly string I2O25 = "I2O5";             // interleaved 2 of 5
        /// <summary>
        /// UPC and EAN share this one device name, which is sent for CodeType.UPC.
        /// </summary>
        public static readonly string UPC_EAN = "UPC_EAN";
        public static readonly string FOUR_STATE_RMC = "FOUR_STATE_RMC";
        public static readonly string FOUR_STATE_JAP = "FOUR_STATE_JAP";
        public static readonly string FOUR_STATE_IMB = "FOUR_STATE_IMB";
        public static readonly string RPC = "RPC";
        public static readonly string EAN_UCC = "EAN_UCC";
        public static readonly string DOTCODE = "DOTCODE";
        public static readonly string DATAMATRIX = "DATAMATRIX";
        public static readonly string DATABAR = "DATABAR";
        public static readonly string CODABAR = "CODABAR";
        public static readonly string C93 = "C93";
        public static readonly string C39_CONVERT_TO_C32 = "C39_CONVERT_TO_C32";
        public static readonly string C39 = "C39";
        public static readonly string C25 = "C25";
        public static readonly string C11 = "C11";
        public static readonly string C128 = "C128";
        public static readonly string AZTECCODE = "AZTECCODE";
        public static readonly string VERICODE = "VERICODE";
        public static readonly string FOUR_STATE_AUS = "FOUR_STATE_AUS";
    }
}
