/*
 * Receiver-side contract whose methods match the device event signatures, so one implementer can
 * be wired to a device's events. Each method carries the reporting device, with two exceptions.
 * Device_OnConnected takes lists of devices and error messages instead. Device_OnDisconnected
 * drops the EventArgs that DisconnectionHandler carries.
 */
using Evribex.XamarinScannerLibrary.Helpers;
using Evribex.XamarinScannerLibrary.Objects;
using System.Collections.Generic;

namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal interface IScannerActivity
    {
        void Device_OnConnected(List<IScannerDevice> devices, bool success, List<string> errorMessages);
        void Device_OnDisconnected(IScannerDevice device);
        void Device_OnResults(IScannerDevice device, List<ReadResult> results, bool finished);
        void Device_OnDeviceInfo(IScannerDevice device, Constants.InformationTypes infoType, string value);
        void Device_OnBatteryStatus(IScannerDevice device, int level, bool charging);
        void Device_OnError(IScannerDevice device, string errorMessage);
        void Device_OnSettingsSaved(IScannerDevice device, bool result, string errorMessage);
        void Device_OnConfigurationLoaded(IScannerDevice device, bool result, string errorMessage);
        void Device_OnFirmwareUpgraded(IScannerDevice device, bool result, string errorMessage);
        void Device_OnEmergencyShutdown(IScannerDevice device, string reason);
    }
}
