/*
 * Declares the state that screens and services share. It groups the realm and the device identity,
 * then synchronization and the active user, then the scan operation in progress with its working
 * documents, ordered quantities and phase. Callers can assign only the members that have setters.
 * Everything else changes inside the implementation, or through RefreshDevice and the operation
 * methods declared at the end.
 */
using System.Collections.Generic;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Application;

/// <summary>
/// The state the screens and services share: the device, its tracking location and settings, the user, the
/// operation in progress and the main realm.
/// </summary>
public interface IApplicationContext
{
    Realm Realm { get; }
    RDevice CurrentDevice { get; }
    RBusinessEntity TrackingLocation { get; }
    string DeviceCode { get; }
    IDeviceSettingsModel DeviceSettings { get; }
    IRoleAuthorizationProvider AuthorizationProvider { get; }
    string ApplicationLanguage { get; }
    /// <summary>
    /// This is the only member here that touches the device-related values, since CurrentDevice,
    /// TrackingLocation, DeviceCode and DeviceSettings have no setters.
    /// </summary>
    void RefreshDevice();

    bool SyncOnGoing { get; set; }
    Synchronization.SynchronizationResult LastSynchronizationResults { get; set; }
    RUser CurrentActiveUser { get; set; }
    List<HLegislationEventType> LegislationProperties { get; }
    bool IsSsccManagementEnabled { get; }
    bool IsJalvevoPalletEnabled { get; }

    CodeCountingModes CodeCountingMode { get; set; }
    bool CodeWasSuccessfullyScanned { get; }
    List<RDocument> WorkingDocuments { get; }
    RDocument WorkingDocument { get; }
    RDocument WorkingDeliveryNote { get; set; }
    /// <summary>
    /// A SortedSet keeps the codes in order and drops duplicates, so adding a code that is already
    /// present leaves the set unchanged.
    /// </summary>
    SortedSet<string> WorkingImplicitDisaggregation { get; }
    SortedSet<string> WorkingAggregationChildren { get; set; }
    /// <summary>
    /// Cases, bundles and units are three separate settable counters, and HasOrderedQuantites is
    /// read-only, so callers set the counters and only read the flag.
    /// </summary>
    int CurrentOrderedCasesQuantity { get; set; }
    int CurrentOrderedBundlesQuantity { get; set; }
    int CurrentOrderedUnitsQuantity { get; set; }
    bool HasOrderedQuantites { get; }
    string LastJalvevoCasePrinted { get; set; }
    /// <summary>
    /// Type and phase have no setters, so callers of this interface move them only through the four
    /// methods below.
    /// </summary>
    OperationType CurrentOperationType { get; }
    OperationPhase CurrentOperationPhase { get; }
    void BeginScanningCodesOperationPhase();
    void BeginFinalizingOperationPhase();
    void SetOperationType(OperationType operationType);
    void ResetScanOperation();
}
