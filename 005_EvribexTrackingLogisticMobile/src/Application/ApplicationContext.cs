using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Microsoft.AppCenter;
using Microsoft.Extensions.Logging;
using Realms;

namespace Evribex.Tracking.Logistic.Mobile.Application;

/// <summary>
/// Shared state for the screens. Realm objects read here belong to the main UI realm, and the
/// device, settings and legislation values are cached after their first read.
/// </summary>
public class ApplicationContext : IApplicationContext
{
    private readonly Lazy<Realm> realm;

    private DeviceSettingsModel settingsModel;
    private RDevice device;
    private readonly Lazy<IRoleAuthorizationProvider> roleAuthorizationProvider;
    private readonly ILogger<ApplicationContext> logger;

    public ApplicationContext(Func<IRoleAuthorizationProvider> roleAuthorizationProvider, RealmGate realmGate, ILogger<ApplicationContext> logger)
    {
        this.roleAuthorizationProvider = new Lazy<IRoleAuthorizationProvider>(roleAuthorizationProvider);
        // The realm is only fetched from the gate on first use, not during construction.
        this.realm = new Lazy<Realm>(() => realmGate.MainUiRealm);
        // Loaded once on first access and never reloaded, so descriptor changes made later are not
        // picked up.
        this.legislationProperties = new Lazy<List<HLegislationEventType>>(() => this.LoadLegislationProperties());
        // The implicit disaggregation and aggregation sets stay null until ResetScanOperation
        // runs.
        WorkingDocuments = new List<RDocument>();
        this.logger = logger;
    }

    public RBusinessEntity TrackingLocation => this.CurrentDevice.TrackingLocation;

    /// <summary>
    /// Falls back to "UNKNOWN" when the stored device has no code.
    /// </summary>
    public string DeviceCode => this.CurrentDevice.Code ?? "UNKNOWN";

    /// <summary>
    /// Created on first access and kept for the lifetime of this context.
    /// </summary>
    public IDeviceSettingsModel DeviceSettings => this.settingsModel ??= new DeviceSettingsModel(this);

    public RDevice CurrentDevice
    {
        get
        {
            var res = this.device;
            // A cached Realm object stops being valid once it is deleted or its realm is closed,
            // so it is then read again.
            if (res != null && res.IsValid)
            {
                return res;
            }

            // Single throws unless exactly one RDevice is stored.
            this.device = res = this.Realm.All<RDevice>().Single();
            // The App Center user id is set again on every re-read of the device.
            AppCenter.SetUserId(res?.Id.ToString() ?? "0");

            return res;
        }
    }

    public  void RefreshDevice()
    {
        // The next CurrentDevice access re-queries the realm.
        this.device = null;
    }

    public IRoleAuthorizationProvider AuthorizationProvider => this.roleAuthorizationProvider.Value;

    public bool SyncOnGoing { get; set; }

    #region Realm properties

    /// <summary>
    /// The events are materialized with ToList, so SelectMany runs in memory. This is true only
    /// when some local event holds at least one item.
    /// </summary>
    public bool CodeWasSuccessfullyScanned => this.GetCurrentWorkingDocument()?.LocalEvents?.ToList().SelectMany(e => e.Items).Any() == true;

    public static string ApplicationLanguage { get; set; }

    string IApplicationContext.ApplicationLanguage => ApplicationContext.ApplicationLanguage;
    public static string SettingsPassword { get; set; }

    public static bool Enable1DSymbology { get; set; }
    public static ScannerType ScanOperationScannerDecoder { get; set; }

    public static ScannerNotifications ScannerNotification { get; set; }
    
    public static bool HideUnitTypeIcon { get; set; }

    /// <summary>
    /// If the same entity is scanned twice, notify a warning.
    /// </summary>
    public static bool DoubleScanNotfication { get; set; }

    /// <summary>
    /// When learning or updating new codes to the app, this flag prevents the automatic removal of
    /// old data, so that, for example, all your update data and learning data accumulates on the
    /// device.
    /// </summary>
    public static bool DisableCleanupOnDock { get; set; }

    public CodeCountingModes CodeCountingMode { get; set; }

    public static bool AutoJumpToNextScreen { get; set; }

    public Synchronization.SynchronizationResult LastSynchronizationResults { get; set; }

    private Lazy<List<HLegislationEventType>> legislationProperties { get; set; }

    public List<HLegislationEventType> LegislationProperties => legislationProperties.Value;

    public bool IsSsccManagementEnabled => this.AuthorizationProvider.CheckAuthorization(MobileRoles.SSCC)
                                && this.DeviceSettings.EnableSsccManagement;

    /// <summary>
    /// This uses the same EnableSsccManagement setting as SSCC, so turning that setting off
    /// disables both.
    /// </summary>
    public bool IsJalvevoPalletEnabled => this.AuthorizationProvider.CheckAuthorization(MobileRoles.JalvevoPallet)
                                      && this.DeviceSettings.EnableSsccManagement;

    #endregion

    #region Realm objects

    public List<RDocument> WorkingDocuments { get; private set; }

    public RDocument WorkingDocument => GetCurrentWorkingDocument();

    public OperationType CurrentOperationType { get; private set; }

    public OperationPhase CurrentOperationPhase { get; private set; }

    /// <summary>
    ///     Only holds those implicit disaggregations, that the we are currently operating on.
    ///     Everything else, is in the database.
    /// </summary>
    public SortedSet<string> WorkingImplicitDisaggregation { get; private set; }

    /// <summary>
    ///     These are the children that are being aggregated on the parent code that are currently
    ///     being scanned.
    /// </summary>
    public SortedSet<string> WorkingAggregationChildren { get; set; }

    public RDocument WorkingDeliveryNote { get; set; }

    public int CurrentOrderedCasesQuantity { get; set; }

    public int CurrentOrderedBundlesQuantity { get; set; }

    public int CurrentOrderedUnitsQuantity { get; set; }

    public string LastJalvevoCasePrinted { get; set; }

    public bool HasOrderedQuantites
    {
        // True when any ordered quantity is set. For example, 0 cases, 0 bundles and 2 units gives
        // 2, which is greater than 0.
        get => this.CurrentOrderedUnitsQuantity+this.CurrentOrderedBundlesQuantity+this.CurrentOrderedCasesQuantity > 0;
    }
    
    public RUser CurrentActiveUser { get; set; }

    #endregion

    public Realm Realm => realm.Value;

    
    /// <summary>
    /// This method is used mostly for single-document situation.
    /// 
    /// THIS MUST BE STATELESS!
    /// </summary>
    private RDocument GetCurrentWorkingDocument()
    {
        // Returns null when the list is null or empty.
        if (this.WorkingDocuments == null || !this.WorkingDocuments.Any())
        {
            return null;
        }

        if (this.WorkingDocuments.Count == 1)
        {
            return this.WorkingDocuments[0];
        }

        // With several documents, only non-implicit "BriveriaDocument" ones count. The one whose
        // first local event is earliest wins, documents without events are skipped, and the result
        // may be null.
        return this.WorkingDocuments.Where(d => !d.IsImplicitDisaggregationDocument && d.DocumentType == "BriveriaDocument")
                                    .Select(d => new {d, evtDateTime = d.LocalEvents.FirstOrDefault()?.EventDateTimeUtc })
                                    .Where(a => a.evtDateTime.HasValue)
                                    .OrderBy(a => a.evtDateTime)
                                    .Select(a => a.d)
                                    .FirstOrDefault();
    }

    #region Implicit disaggregation helpers

    public void BeginScanningCodesOperationPhase()
    {
        this.CurrentOperationPhase = OperationPhase.ScanningCodes;
    }

    public void BeginFinalizingOperationPhase()
    {
        this.CurrentOperationPhase = OperationPhase.FinalizingOperation;
    }

    public void SetOperationType(OperationType operationType)
    {
        this.CurrentOperationType = operationType;
        // Choosing a type always restarts the phase at SelectingOperationType.
        this.CurrentOperationPhase = OperationPhase.SelectingOperationType;
    }

    /// <summary>
    ///     Prepares the in-memory structures for a new scan/operation. For example, we can't keep
    ///     all the implicit disaggregation codes of a document in memory.
    /// </summary>
    public void ResetScanOperation()
    {
        this.logger.LogInformation("ApplicationContext:ResetScanOperation We are clearing the WorkingDocuments list.");
        // New instances replace the old ones, so references taken earlier keep the old contents.
        this.WorkingDocuments = new List<RDocument>();
        this.WorkingImplicitDisaggregation = new SortedSet<string>();
        this.WorkingAggregationChildren = new SortedSet<string>();
        this.WorkingDeliveryNote = null;
        this.CurrentOrderedCasesQuantity = 0;
        this.CurrentOrderedBundlesQuantity = 0;
        this.CurrentOrderedUnitsQuantity = 0;
    }

    private List<HLegislationEventType> LoadLegislationProperties()
    {
        // Each property's Parent is cast to REventTypeDescriptor, so it must be that descriptor.
        return this.Realm.All<REventTypeDescriptor>()
            .ToList()
            .SelectMany(r => r.Properties)
            .Select(rd =>
                new HLegislationEventType
                {
                    EventTypeId = ((REventTypeDescriptor)rd.Parent).EventTypeId,
                    EventName = ((REventTypeDescriptor)rd.Parent).Name,
                    Legislation = rd.Legislation,
                    PropertyName = rd.Name,
                    PropertyValue = rd.Value
                }).ToList();
    }

    #endregion
}
