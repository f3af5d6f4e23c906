/*
 * Holds one scanned barcode's text, symbology name and good-read flag.
 */
namespace Evribex.Library.Mobile.Scanner.Honeywell.Droid
{
    internal class ReadResult
    {
        public bool IsGoodRead;
        public string Symbology;
        public string ScannedCode;
    }
}
