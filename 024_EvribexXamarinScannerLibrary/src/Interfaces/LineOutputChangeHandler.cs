/*
 * Callback signature reporting a device's output line number and its new value.
 */
namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal delegate void LineOutputChangeHandler(IScannerDevice device, byte lineOutput, byte value);
}
