/*
 * Callback signature reporting whether saving a device's settings succeeded, with error text.
 */
namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal delegate void SaveSettingsHandler(IScannerDevice device, bool result, string errorMessage);
}
