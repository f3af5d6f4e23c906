/*
 * Callback signature reporting whether a device's configuration load succeeded, with error text.
 */
namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal delegate void ConfigurationLoadHandler(IScannerDevice device, bool result, string errorMessage);
}
