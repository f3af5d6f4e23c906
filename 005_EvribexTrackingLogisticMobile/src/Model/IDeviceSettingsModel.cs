/*
 * Declares the device settings as typed, read-only values. Every member but Refresh and
 * IsTransmissionTargetEnabled is a getter, so callers can read settings through it but never set
 * them.
 */
namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// The device settings received from the server, read as typed values.
    /// </summary>
    public interface IDeviceSettingsModel
    {
        void Refresh();
        int HoursToEnforceSynchronizationWithServer { get; }
        int TrackedDataRetentionPeriod { get; }
        int TransactionalDataRetentionPeriod { get; }
        int AggregationRetentionPeriod { get; }
        bool LocationRequired { get; }
        bool LoginRequired { get; }
        int InactivityTimeoutInSeconds { get; }
        bool IsOrderPickingOnStrictMode { get; }
        bool AllowsSyncDestWithoutFID { get; }
        bool AllowsSyncSoldToNoEOID { get; }
        bool AllowSelectionOfContainerUnitType { get; }
        StockControlMode StockControl { get; }
        int StockControlHistory { get; }
        /// <summary>
        /// The ResolverSettings that ScanOperationViewModel.ProcessCode passes to the resolver
        /// engine with each scanned code; a per-scan copy in one aggregation mode can be made with
        /// the ResolverSettings copy constructor.
        /// </summary>
        ResolverSettings CodeSettings { get; }
        bool EnableUnlabelledItems { get; }
        bool Enable1D2DCheckBox { get; }
        ImplicitDisaggregationMode ImplicitDisaggregationMode { get; }
        /// <summary>
        /// The SSCC settings are an extension digit, a company prefix, and a serial range with a
        /// size and a current index; this interface only reads them.
        /// </summary>
        int SsccExtensionDigit { get; }
        string SsccCompanyPrefix { get; }
        long SsccFirstSerial { get; }
        long SsccLastSerial { get; }
        int SsccRangeSize { get; }
        long SsccCurrentIndex { get; }
        bool EnableSsccManagement { get; }
        bool ManualCodeInput { get; }
        bool IsSyrarexFeatureActivated { get; }
        bool IsChinaFeatureActivated { get; }
        string ParentItemValidationRegExp { get; }
        bool PreventMultipleCodeActivation { get; }
        ProductSelectionMode ProductSelectionMode { get; }
        /// <summary>
        /// Targets are queried by type through this one method instead of each having its own flag.
        /// </summary>
        bool IsTransmissionTargetEnabled(TargetTypes targetType);
    }
}
