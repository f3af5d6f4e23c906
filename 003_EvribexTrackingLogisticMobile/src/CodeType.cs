/*
 * Defines the enums shared by the scanner code: symbologies, scan modes, connection states, scan
 * outcomes, scanner events and notification kinds. Each enum lists its distinct values first,
 * numbered from 0 in order. Alias names follow and reuse those values, so an alias and its target
 * compare equal and cannot be told apart at run time.
 */
namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Barcode symbologies; the scanner managers spell several of them in more than one way, each spelling an alias.
    /// </summary>
    public enum CodeType
    {
        Code128,
        DataMatrix,
        DotCode,
        ITF,
        QRCode,
        UPC,
        Code39,
        RSS,
        EAN,
        EAN8,
        EAN_13,
        GS1128,
        GS1,
        UPCA,
        UPCE,
        OCR,

        /// <summary>
        /// Aliases add no values. Inserting a member above this point renumbers every later
        /// symbology together with its aliases. ToString on a shared value may return either
        /// spelling, so compare values rather than names.
        /// </summary>
        CODE128 = Code128,
        Code_128 = Code128,
        CodeHidden = Code128,
        Matrix = DataMatrix,
        Dot = DotCode,
        Code25 = ITF,
        Interleaved_2_of_5 = ITF,
        QR = QRCode,
        QRCODE = QRCode,
        UPCEAN = UPC,
        UPC_EAN = UPC,
        EAN128 = GS1128,
        GS128 = GS1128
    }

    public enum ScannerMode
    {
        OneShot,
        Continuous,
        ContinuousUntilCancel,

        OneAttempt = OneShot,
        Single = OneShot,
        SoftTrigger = OneShot,
        Selection = OneShot,
        AlwaysListening = OneShot,
        Continue = Continuous,
        ContinuousMode = Continuous,
        TriggerListening = Continuous,
        ContinousContinueDetecting = Continuous
    }

    public enum ScannerConnectionStatus
    {
        Disconnected,
        Connecting,
        Connected,

        NoDevice = Disconnected,
        PairingInProgress = Connecting,
        OnlyPaired = Connected
    }

    public enum CodeScanCompletedStatus
    {
        Success,
        Failure,
        Unknown,
        Cancelled,

        Ok = Success,
        Error = Failure,
        Failed = Failure,
        ScanError = Failure
    }

    public enum ScannerEventType
    {
        Error,
        NotDetected,
        CognexConfigFileLoaded,
        CognexConfigFileLoadError,
        CognexConfigFileNotFound,

        SharedError = Error,
        ConnectFailure = NotDetected,
        ConfigurationLoadSuccessful = CognexConfigFileLoaded,
        ConfigurationLoadFailure = CognexConfigFileLoadError,
        ConfigurationNotFound = CognexConfigFileNotFound
    }

    /// <summary>
    /// The feedback for a scan; the default value is the silent one.
    /// </summary>
    public enum ScannerNotificationType
    {
        /// <summary>
        /// Set explicitly to 0 so that an unset field of this type means Scanning, which
        /// ScannerBase.GetNotificationEffect maps to an empty sound and no vibration.
        /// </summary>
        Scanning = 0,
        Success,
        Fail,
        NotIdentified,

        Card = Scanning,
        Barcode = Success,
        Error = Fail,
        Warning = NotIdentified
    }
}
