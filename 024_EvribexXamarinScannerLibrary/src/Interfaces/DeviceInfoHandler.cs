/*
 * Callback signature delivering one typed piece of device information as a string.
 */
using Evribex.XamarinScannerLibrary.Helpers;

namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal delegate void DeviceInfoHandler(IScannerDevice device, Constants.InformationTypes type, string value);
}
