/*
 * Maps a symbology name to the values two reader interfaces use. The string constants are the
 * keys. GetSymbologyByName hands a name to the SDK's Symbology.ValueOf. SymbologyTypeToManateeInt
 * turns a name into an integer code, and SymbologyTypeToDatamanDMCC turns it into a "SET SYMBOL.*"
 * DMCC command prefix. Both converters compare the argument with each constant in turn using
 * case-sensitive string equality. They return at the first match and fall back to a sentinel (-1
 * or "") for anything else, including null.
 */
using Com.Cognex.Mobile.Barcode.Sdk;

namespace Evribex.Cognex.MXDevice
{
	static class SymbologyType
	{

		/// <summary>
		/// Each constant's value matches its field name except I2O25, whose value is "I2O5".
		/// Callers must pass these exact strings, because the converters compare by value and case.
		/// </summary>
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
		/// The field name and its value differ, so pass I2O25 itself (value "I2O5") to the
		/// converters rather than the text "I2O25".
		/// </summary>
		public static readonly string I2O25 = "I2O5";
		public static readonly string UPC_EAN = "UPC_EAN";
		public static readonly string FOUR_STATE_RMC = "FOUR_STATE_RMC";
		public static readonly string FOUR_STATE_JAP = "FOUR_STATE_JAP"; //  4-state JAP (Orange Zebra);
		public static readonly string FOUR_STATE_IMB = "FOUR_STATE_IMB";  //4-state IMB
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

        /// <summary>
        /// The string goes straight to Symbology.ValueOf with no check against the constants above.
        /// </summary>
        public static Symbology GetSymbologyByName(string SymbologyType)
        {
            return Symbology.ValueOf(SymbologyType);
        }

		//For Manatee SDK

		public static int SymbologyTypeToManateeInt(string symbologyType)
        {
            // Several names share one result. FOUR_STATE_UPU, POSTNET, PLANET, FOUR_STATE_JAP,
            // FOUR_STATE_RMC, FOUR_STATE_IMB and FOUR_STATE_AUS all give 32768, so the result
            // cannot be mapped back to a single name.
            if (symbologyType == FOUR_STATE_UPU)
            {
                return 32768;
            }
            if (symbologyType == QR)
            {
                return 1;
            }
            if (symbologyType == POSTNET)
            {
                return 32768;
            }
            if (symbologyType == PLANET)
            {
                return 32768;
            }
            if (symbologyType == PHARMACODE)
            {
                // PHARMACODE, OCR, I2O25, RPC, DATABAR, C39_CONVERT_TO_C32 and VERICODE all return
                // 0. This differs from the -1 returned for names not listed.
                return 0;
            }
            if (symbologyType == PDF417)
            {
                // PDF417 and MICROPDF417 both give 64, and UPC_EAN and EAN_UCC both give 16.
                return 64;
            }
            if (symbologyType == OCR)
            {
                return 0;
            }
            if (symbologyType == MSI)
            {
                return 8192;
            }
            if (symbologyType == MICROPDF417)
            {
                return 64;
            }
            if (symbologyType == MAXICODE)
            {
                return 16384;
            }
            if (symbologyType == I2O25)
            {
                return 0;
            }
            if (symbologyType == UPC_EAN)
            {
                return 16;
            }
            if (symbologyType == FOUR_STATE_JAP)
            {
                return 32768;
            }
            if (symbologyType == FOUR_STATE_RMC)
            {
                return 32768;
            }
            if (symbologyType == FOUR_STATE_IMB)
            {
                return 32768;
            }
            if (symbologyType == RPC)
            {
                return 0;
            }
            if (symbologyType == EAN_UCC)
            {
                return 16;
            }
            if (symbologyType == DOTCODE)
            {
                return 2048;
            }
            if (symbologyType == DATAMATRIX)
            {
                return 2;
            }
            if (symbologyType == DATABAR)
            {
                return 0;
            }
            if (symbologyType == CODABAR)
            {
                return 1024;
            }
            if (symbologyType == C93)
            {
                return 512;
            }
            if (symbologyType == C39_CONVERT_TO_C32)
            {
                return 0;
            }
            if (symbologyType == C39)
            {
                return 8;
            }
            if (symbologyType == C25)
            {
                return 256;
            }
            if (symbologyType == C11)
            {
                return 4096;
            }
            if (symbologyType == C128)
            {
                return 32;
            }
            if (symbologyType == AZTECCODE)
            {
                return 128;
            }
            if (symbologyType == VERICODE)
            {
                return 0;
            }
            if (symbologyType == FOUR_STATE_AUS)
            {
                return 32768;
            }
            // Reached for null, an unlisted name or a different letter case. For example, "qr"
            // returns -1 while "QR" returns 1.
            return -1;

        }

		////For DMCC Commands
		static public string SymbologyTypeToDatamanDMCC(string symbologyType)
		{

			// The result is only the command prefix with no value, so callers must append the
			// on/off argument before sending it to the device.
			if (symbologyType == FOUR_STATE_UPU)
			{
				return "SET SYMBOL.4STATE-UPU";
			}
			if (symbologyType == QR)
			{
				return "SET SYMBOL.QR";
			}
			if (symbologyType == POSTNET)
			{
				return "SET SYMBOL.POSTNET";
			}
			if (symbologyType == PLANET)
			{
				return "SET SYMBOL.PLANET";
			}
			if (symbologyType == PHARMACODE)
			{
				return "SET SYMBOL.PHARMACODE";
			}
			if (symbologyType == PDF417)
			{
				return "SET SYMBOL.PDF417";
			}
			if (symbologyType == OCR)
			{
				return "SET SYMBOL.OCR";
			}
			if (symbologyType == MSI)
			{
				return "SET SYMBOL.MSI";
			}
			if (symbologyType == MICROPDF417)
			{
				return "SET SYMBOL.MICROPDF417";
			}
			if (symbologyType == MAXICODE)
			{
				return "SET SYMBOL.MAXICODE";
			}
			if (symbologyType == I2O25)
			{
				// The command text uses "I2O5", which matches the I2O25 constant's value rather
				// than its name.
				return "SET SYMBOL.I2O5";
			}
			if (symbologyType == UPC_EAN)
			{
				return "SET SYMBOL.UPC-EAN";
			}
			if (symbologyType == FOUR_STATE_JAP)
			{
				return "SET SYMBOL.4STATE-JAP";
			}
			if (symbologyType == FOUR_STATE_RMC)
			{
				return "SET SYMBOL.4STATE-RMC";
			}
			if (symbologyType == FOUR_STATE_IMB)
			{
				return "SET SYMBOL.4STATE-IMB";
			}
			if (symbologyType == EAN_UCC)
			{
				return "SET SYMBOL.EAN-UCC";
			}
			if (symbologyType == DOTCODE)
			{
				return "SET SYMBOL.DOTCODE";
			}
			if (symbologyType == DATAMATRIX)
			{
				return "SET SYMBOL.DATAMATRIX";
			}
			if (symbologyType == DATABAR)
			{
				return "SET SYMBOL.DATABAR";
			}
			if (symbologyType == CODABAR)
			{
				return "SET SYMBOL.CODABAR";
			}
			if (symbologyType == C93)
			{
				return "SET SYMBOL.C93";
			}
			// C39_CONVERT_TO_C32 is checked before C39. Because matching is by exact equality, the
			// order does not change which branch is taken.
			if (symbologyType == C39_CONVERT_TO_C32)
			{
				return "SET SYMBOL.C39-CONVERT-TO-C32";
			}
			if (symbologyType == C39)
			{
				return "SET SYMBOL.C39";
			}
			if (symbologyType == C25)
			{
				return "SET SYMBOL.C25";
			}
			if (symbologyType == C11)
			{
				return "SET SYMBOL.C11";
			}
			if (symbologyType == C128)
			{
				return "SET SYMBOL.C128";
			}
			if (symbologyType == AZTECCODE)
			{
				return "SET SYMBOL.AZTECCODE";
			}
			if (symbologyType == VERICODE)
			{
				return "SET SYMBOL.VERICODE";
			}
			if (symbologyType == FOUR_STATE_AUS)
			{
				return "SET SYMBOL.4STATE-AUS";
			}


			// Empty string for null or unlisted input, including RPC, which has no branch here.
			// Callers should treat "" as meaning no command to send.
			return "";
		}

	}
}
