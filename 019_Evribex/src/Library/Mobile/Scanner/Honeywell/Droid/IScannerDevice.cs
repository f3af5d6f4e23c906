/*
 * Defines the contract a scanner device offers to its manager. Callers subscribe to four events:
 * connection outcome, result batches with a finished flag, errors with a flag for whether the user
 * should see them, and disconnection. They drive the device through the async Connect/Disconnect
 * and symbology methods. Each handler receives the raising device as its first argument.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Enums;

namespace Evribex.Library.Mobile.Scanner.Honeywell.Droid
{
    using System;

    internal interface IScannerDevice
    {
        event ConnectionHandler OnConnected;
        event DisconnectionHandler OnDisconnected;
        event ResultsHandler OnResults;
        event ErrorHandler OnError;
        
        ScannerType ScannerType { get; set; }
        int DoubleReadTimeout { get; set; }
        int AntennaPower { get; set; }

        void InitDevice();
        Task Connect();
        Task Disconnect();
        Task SetSymbologiesTypeEnabled(Dictionary<CodeType, bool> symbologies, bool enabled);
        Task SetSymbologyTypeEnabled(CodeType symbology, bool enabled);
        Task DisableAllSymbologies();
        bool IsScannerOnCharger();
        void Release();
    }

    /// <summary>
    /// The finished flag is passed through unchanged as CodeScanCompletedEventArgs.IsFinished by
    /// HoneywellScannerManager.
    /// </summary>
    internal delegate void ResultsHandler(IScannerDevice device, List<ReadResult> results, bool finished);

    /// <summary>
    /// When notifyUser is true, HoneywellScannerManager shows the message to the user; otherwise it
    /// only logs it.
    /// </summary>
    internal delegate void ErrorHandler(IScannerDevice device, string errorMessage, bool notifyUser);

    internal delegate void ConnectionHandler(IScannerDevice device, bool result, string errorMessage);

    internal delegate void DisconnectionHandler(IScannerDevice device, EventArgs e);
}
