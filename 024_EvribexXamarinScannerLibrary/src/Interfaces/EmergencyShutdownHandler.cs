/*
 * Callback signature reporting that a device shut down urgently, with a reason.
 */
namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal delegate void EmergencyShutdownHandler(IScannerDevice device, string reason);
}
