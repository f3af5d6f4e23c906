// Stand-in for Urovo's scanner SDK (a scanner device): its symbologies, and the device's scan engine, which hands
// each read to the apps as the "android.intent.ACTION_DECODE_DATA" broadcast.
using Android.Content;

namespace Android.Device.Scanner.Configuration
{
    public enum Symbology
    {
        None, Qrcode, Pdf417, Msi, Micropdf417, Interleaved25, Upce, Dotcode, Datamatrix, Codabar, Code93, Code39,
        Discrete25, Code11, Code128, Aztec, Ean13
    }
}

namespace Android.Device
{
    using Android.Device.Scanner.Configuration;

    public static class ScanEngine
    {
        /// <summary>
        /// The engine reads a code: it broadcasts the code, its symbology and its length.
        /// </summary>
        public static void Read(string code, Symbology symbology)
        {
            Android.App.Application.Context.SendBroadcast(new Intent("android.intent.ACTION_DECODE_DATA")
                .PutExtra("barcode_string", code)
                .PutExtra("barcodeType", (int)symbology)
                .PutExtra("length", code.Length));
        }
    }
}
