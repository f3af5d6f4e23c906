namespace Evribex.Tracking.Logistic.Mobile.Printer
{
    /// <summary>
    /// Why a print failed.
    /// </summary>
    public enum BluetoothPrintError
    {
        NoError,
        ConnectionError,
        NoPrinterSelected,
        PrinterNotReady,
        UnhandledError
    }
}
