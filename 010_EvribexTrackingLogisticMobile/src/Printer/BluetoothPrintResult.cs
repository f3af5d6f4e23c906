/*
 * Holds the result of one Bluetooth label send: whether it succeeded and its error code.
 */
using Zebra.Sdk.Comm;
using Zebra.Sdk.Printer;
using Zebra.Sdk.Printer.Discovery;

namespace Evribex.Tracking.Logistic.Mobile.Printer
{
    public class BluetoothPrintResult
    {
        public bool IsSuccess { get; set; }
        public BluetoothPrintError ErrorCode { get; set; }
    }
}
