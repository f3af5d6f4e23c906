namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// The synchronization state of an event (REvent.SyncState): 0 not yet sent (an operation in progress too), 1 sent, 2 being sent, 3 recalled by
    /// the server, 4 a draft kept on the device. The screens name the states in several ways.
    /// </summary>
    public static class SyncState
    {
        public const byte NotSynced = 0;
        public const byte NEW = NotSynced;
        public const byte Created = NotSynced;
        public const byte NotSynchonized = NotSynced;
        public const byte Synchronized = 1;
        public const byte Transmitting = 2;
        public const byte Exporting = Transmitting;
        public const byte InProgress = NotSynced;
        public const byte Synchronizing = Transmitting;
        public const byte Recalled = 3;
        public const byte LocallyTracked = 4;
    }

    /// <summary>
    /// An event's synchronization state as the event list shows it.
    /// </summary>
    public enum SynchronizationState : byte
    {
        NotSynced = SyncState.NotSynced,
        Synced = SyncState.Synchronized,
        Recall = SyncState.Recalled,
        Draft = SyncState.LocallyTracked,
        NotYetSynchronized = NotSynced,
        Pending = NotSynced,
        Synchronized = Synced
    }

    public enum DocumentSynchronizationStatus : byte
    {
        Synchronized = SyncState.Synchronized,
        Draft = SyncState.LocallyTracked
    }

    /// <summary>
    /// How a document's quantities are tracked against what is scanned.
    /// </summary>
    public enum DocumentTrackingType2
    {
        None = 0,
        All,
        FullyTracked,
        Gtin,
        Locked,
        Loose,
        ProductOnly,
        ProductOnlyNoCount,
        TrackOnBarCodes,
        TrackOnRegPoints,
        Until,
        Load,
        ShippingNotice,
        UnLoading
    }

    /// <summary>
    /// The systems events are transmitted to; each is switched on by a device setting.
    /// </summary>
    public enum TargetTypes
    {
        iProcess = 1,
        Evribex_Repository = 2,
        Evribex_ReportingInterface = 3,
        Inextrack = 4,
        Itrack = 5,
        DctaHub = 6,
        InextrackTracking = 7,
        SolvatiaEpcisOut = 8,

        // The event list's names for the targets above.
        BrivonorTPDTarget = Inextrack,
        BrivonorTracking = InextrackTracking,
        SolvatiaEpcisOutTarget = SolvatiaEpcisOut
    }

    public enum StockControlMode
    {
        None = 0,
        Disabled = 1,
        Use = 2,
        FIFO = 3
    }

    /// <summary>
    /// The kind of tracking location, held in the location mask bits of a business entity's flags.
    /// </summary>
    [System.Flags]
    public enum TrackingLocationType
    {
        Warehouse = 0,
        Vehicle = 1,
        Shop = 2,
        LocationMask = 0xF
    }

    /// <summary>
    /// The roles of business entities in a legacy document.
    /// </summary>
    public enum BusinessEntityTypeIds : byte
    {
        StockOwner = 2,
        SoldTo = 4,
        ShipTo = 5
    }

    /// <summary>
    /// Which items an event list shows: those scanned into a location, or those going out of it.
    /// </summary>
    public enum EventState
    {
        ScannedItems,
        OutgoingItems
    }

    public enum ImplicitDisaggregationMode : byte
    {
        Ignore = 0,
        Warn = 1,
        Accept = 2,
        AcceptAndNotify = 3
    }

    public enum ProductSelectionMode
    {
        None = 0,
        Optional = 1,
        Mandatory = 2
    }

    /// <summary>
    /// The kinds of templates (RTemplate.TemplateType).
    /// </summary>
    public static class TemplateType
    {
        public const int Preparation = 1;
        public const int Print = 2;
    }

    /// <summary>
    /// Flags of the legacy store's item-to-event links.
    /// </summary>
    [System.Flags]
    public enum ItemToEventFlag : short
    {
        None = 0,
        IsAggregated = 1,
        IsChild = 2
    }

    [System.Flags]
    public enum ItemToEventFlags : short
    {
        RelatedDocumentItem = 4
    }

    /// <summary>
    /// Flags of the legacy store's events that are being changed or removed.
    /// </summary>
    [System.Flags]
    public enum EventFlag
    {
        Updating = 0x10000,
        Deleted = 0x20000
    }

    [System.Flags]
    public enum DocumentPreparationFlags
    {
        IsUserCreated = 1
    }
}
