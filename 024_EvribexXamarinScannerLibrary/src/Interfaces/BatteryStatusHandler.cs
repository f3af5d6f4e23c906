/*
 * Callback signature reporting a device's battery level and whether it is charging.
 */
namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal delegate void BatteryStatusHandler(IScannerDevice device, int level, bool charging);
}
