/*
 * Callback signature reporting a device's connection outcome and any error message.
 */
namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal delegate void ConnectionHandler(IScannerDevice device, bool result, string errorMessage);
}
