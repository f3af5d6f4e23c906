/*
 * Callback signature signalling that a device disconnected, with standard event arguments.
 */
using System;

namespace Evribex.XamarinScannerLibrary.Interfaces
{
    internal delegate void DisconnectionHandler(IScannerDevice device, EventArgs e);
}
