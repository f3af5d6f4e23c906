/*
 * Callback signature reporting a device's firmware upgrade outcome and any error text.
 */
namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal delegate void FirmwareUpgradeHandler(IScannerDevice device, bool result, string errorMessage);
}
