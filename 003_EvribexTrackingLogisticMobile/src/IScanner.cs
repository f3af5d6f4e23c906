/*
 * Declares the contract that screens use to drive a scan engine, and the data it passes back.
 * IScannerManager creates the IScanner for a ScannerType and keeps it as CurrentScanner. A screen
 * starts and stops scanning on it and receives reads as CodeScanCompletedEventArgs through
 * RegisterScanListener; disposing the returned handle ends the listening. IScannerInfo lists the
 * engines on offer, IScannerUserNotification holds the messages shown to the user, and
 * ScannerEvent carries non-scan events with a string dictionary.
 */
using System;
using System.Collections.Generic;
using Evribex.Tracking.Logistic.Mobile.Enums;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// A scan engine as the app uses it.
    /// </summary>
    public interface IScanner
    {
        bool IsScanning { get; }
        bool IsCameraDevice { get; }
        bool MediaInitialized { get; }
        ScannerType GetScannerType();
        void Connect();
        void Disconnect();
        void Release();
        /// <summary>
        /// OneShot is the default. ScannerBase records the mode and sets IsScanning, which
        /// StopScanning clears.
        /// </summary>
        void StartScanning(ScannerMode scannerMode = ScannerMode.OneShot);
        void StopScanning();
        void SetAllSymbologiesEnabled(bool enabled);
        void SetSymbologyEnabled(CodeType symbology, bool enabled);
        void Set1DSymbolsEnabled(bool enabled);
        bool HasCameraCapability();
        /// <summary>
        /// In ScannerBase, Beep gives the device's own feedback; otherwise the device only
        /// vibrates, and only when haptic is true. Scanning has a vibration duration of 0, so it
        /// produces nothing in the base.
        /// </summary>
        void Notify(ScannerNotificationType type, ScannerNotifications notifications, bool haptic);
        IDisposable RegisterScanListener(Action<CodeScanCompletedEventArgs> listener);
        ScannerDescriptor GetDescriptor();
        void SendSimulatorCode(string code);
    }

    /// <summary>
    /// Makes the scanner of a type and keeps the one in use.
    /// </summary>
    public interface IScannerManager
    {
        IScanner CurrentScanner { get; }
        IScanner InitializeScanner(ScannerType type);
    }

    /// <summary>
    /// The scan engines this device offers, keyed by type, with their display names.
    /// </summary>
    public interface IScannerInfo
    {
        Dictionary<ScannerType, string> GetAvailableScanEngines();
        bool IsZebraDevice { get; }
    }

    /// <summary>
    /// The messages a scanner shows to the user.
    /// </summary>
    public interface IScannerUserNotification
    {
        void MessageBoxConfigurationLoadedFailed(string message);
        void MessageBoxConfigurationLoadedSuccessfully(string message);
        void MessageBoxDeviceInitializationError(string message);
        void MessageBoxRFIDConnectionError();
        void MessageBoxRFIDScanChargingError();
        void Vibrate(long duration);
        string MessageRequireRestart { get; }
        string MessageDatawedgeCreated { get; }
        string MessageCloseApp { get; }
    }

    public class CodeScanCompletedEventArgs : EventArgs
    {
        public string Code { get; set; }
        public CodeScanCompletedStatus Status { get; set; }
        public string TypeData { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// ScannerBase.SendSimulatorCode sets this to true, with Success status and the TypeData
        /// "SIMULATOR".
        /// </summary>
        public bool IsFinished { get; set; }
    }

    public class ScannerDescriptor
    {
        public string Model { get; set; }
        public string Firmware { get; set; }
        public string SerialNumber { get; set; }
        public string SDKVersion { get; set; }
    }

    public class ScannerEvent
    {
        public ScannerEvent(ScannerEventType type, Dictionary<string, string> data)
        {
            Type = type;
            Data = data;
        }

        public ScannerEventType Type { get; }
        public Dictionary<string, string> Data { get; }
    }
}
