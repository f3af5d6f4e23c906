using System;

/// <summary>
/// Event flag bits. The tracked-state bits from 4096 to 16384 exclude each other.
/// </summary>
public enum EventFlags
{
    #region GENERAL EVENTFLAGS
    IsNotFinalized = 16,
    HasOwnerShip = 32,
    LostOwnerShip = 64,
    /// <summary>
    /// error: true makes any use of this name a compile error. The value 128 lives on as
    /// IsDocumentEventPreparation.
    /// </summary>
    [Obsolete("This isn't used any more", true)]
    IsEventPreparation = 128,
    IsDocumentEventPreparation = 128,
    /// <summary>
    /// Indicates if the event was created by a Mobile.
    /// </summary>
    IsCreatedOnMobile = 256,
    /// <summary>
    /// Indicates if the event was consumed by the business logic
    /// </summary>
    EventConsumed = 512,
    /// <summary>
    /// Indicates if the event has been tracked
    /// </summary>
    ProductTrack = 1024,
    /// <summary>
    /// Indicates if the track is a dispatchadvice track
    /// </summary>
    DispatchAdviceTrack = 2048,
    #region FULLY/OVER/PARTIAL TRACKED (mutually exclusive)
    /// <summary>
    /// Indicates if all items in this event are fully tracked and track exactly to the expected tracking count.
    /// </summary>
    FullyTracked = 4096,
    /// <summary>
    /// Indicates if this event is overtracking. This means more items were scanned than expected.
    /// </summary>
    OverTracked = 8192,
    /// <summary>
    /// Indicates if this event is partially tracked, because not all items have been scanned yet.
    /// </summary>
    PartialTracked = 16384,
    #endregion
    #endregion

    /// <summary>
    /// 2147483647 - 32112 = 0x7FFF828F. 32112 is the sum of 16, 32, 64, 256, 1024, 2048, 4096, 8192
    /// and 16384, so ANDing with this mask clears those flags but keeps 128
    /// (IsDocumentEventPreparation) and 512 (EventConsumed).
    /// </summary>
    IrrelevantTrackingEvent = 1,
    NotSendableWithDefaultSync = 2,
    CompletedByUser = 4,
    // The callers' names for the flags above.
    SavedByMobile = IsNotFinalized,
    FromMobile = IsCreatedOnMobile,
    ProductTracking = ProductTrack,
    DispatchAdviceTracking = DispatchAdviceTrack,
    PartiallyTracked = PartialTracked,

    TRANSMISSION_PARTNER_FLAG_MASK = int.MaxValue - 32112
}
