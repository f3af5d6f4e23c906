namespace Evribex.Tracking.Logistic.Mobile.Enums
{
    /// <summary>
    /// The kind of operation in progress.
    /// </summary>
    public enum OperationType
    {
        None,
        Scan,
        LabelTemplate,
        MobilePrint,
        Aggregation,
        Stock
    }

    /// <summary>
    /// Where the operation in progress stands.
    /// </summary>
    public enum OperationPhase
    {
        SelectingOperationType,
        ScanningCodes,
        FinalizingOperation
    }

    /// <summary>
    /// How scanned codes are counted: each decoded code, by packing, or by pack unit.
    /// </summary>
    public enum CodeCountingModes
    {
        Decoded,
        Packing,
        PackUnit
    }
}
