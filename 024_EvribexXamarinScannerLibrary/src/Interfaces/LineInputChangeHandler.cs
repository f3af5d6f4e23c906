/*
 * Callback signature reporting a device's input line number and its new value.
 */
namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal delegate void LineInputChangeHandler(IScannerDevice device, byte lineInput, byte value);
}
