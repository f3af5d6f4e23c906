/*
 * Callback signature passing an error message raised by a device.
 */
namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal delegate void ErrorHandler(IScannerDevice device, string errorMessage);
}
