/*
 * Reads the device's settings as typed values: each property looks up its key in a settings
 * dictionary and falls back to a fixed default. The dictionary is taken from the current device
 * when the model is built and again on Refresh. Refresh also drops the cached resolver settings,
 * so CodeSettings rebuilds them on its next read. Feature flags are read from the device's feature
 * list on every call rather than from the settings.
 */
namespace Evribex.Tracking.Logistic.Mobile.Model
{
    using System.Collections.Generic;
    using System.Linq;
    using Evribex.Tracking.Logistic.Mobile.Application;
    using Evribex.Tracking.Logistic.Mobile.Enums;
    using Evribex.Tracking.Logistic.Mobile.Storage;

    public class DeviceSettingsModel : IDeviceSettingsModel
    {
        /// <summary>
        /// This is null when the current device has no settings; every lookup goes through
        /// FindValue on this reference.
        /// </summary>
        private IReadOnlyDictionary<string, string> settings = null;
        private readonly IApplicationContext appContext;

        public DeviceSettingsModel(IApplicationContext appContext)
        {
            this.settings = appContext.CurrentDevice.DeviceSettings?.AsLiveDictionary();
            this.appContext = appContext;
        }

        /// <summary>
        /// Only CodeSettings caches its result, so it is the only value cleared here; all other
        /// properties read the new dictionary on their next access.
        /// </summary>
        public void Refresh()
        {
            this.settings = this.appContext.CurrentDevice.DeviceSettings?.AsLiveDictionary();
            // this will force an update for the Code settings so the next call to CodeSettings will
            // reinitialize
            this.resolverSettings = null;
        }

        public int HoursToEnforceSynchronizationWithServer => this.settings.FindValue("HoursBeforeEnforcingSynchronization", 12);

        public int TrackedDataRetentionPeriod => this.settings.FindValue("TrackedDataRetentionPeriod", 7);

        public int TransactionalDataRetentionPeriod => this.settings.FindValue("TransactionalDataRetentionPeriod", 60);

        public int AggregationRetentionPeriod => this.settings.FindValue("AggregationRetentionPeriod", 365);

        public bool LocationRequired => this.settings.FindValue("LocationRequired", false);

        public bool LoginRequired => this.settings.FindValue("LoginRequired", false);

        public int InactivityTimeoutInSeconds
        {
            get
            {
                // The default of 600 seconds matches the value that replaces a one-day timeout
                // below.
                var inactive = this.settings.FindValue("InactivityTimeoutInSeconds", 600);

                if (inactive == 86_400) //a day is not good, to have a valid session we lower to 10 mins
                    return 600;
                return inactive;
            }
        }

        public bool IsOrderPickingOnStrictMode => this.settings.FindValue("OrderPickingStrictMode", false);

        public bool AllowsSyncDestWithoutFID => this.settings.FindValue("AllowsSyncDestWithoutFID", false);

        public bool AllowsSyncSoldToNoEOID => this.settings.FindValue("AllowsSyncSoldToNoEOID", false);

        public bool AllowSelectionOfContainerUnitType => this.settings.FindValue("AllowSelectionOfContainerUnitType", false);

        public StockControlMode StockControl => (StockControlMode)this.settings.FindValue("StockControl", 0);

        public int StockControlHistory => this.settings.FindValue("StockControlHistory", 21);

        public ResolverSettings CodeSettings
        {
            get
            {
                if (this.resolverSettings != null)
                    return this.resolverSettings;

                // The stored number goes through byte before the enum cast, so only its low eight
                // bits count (257 becomes 1); the other resolver values are cast straight from
                // int.
                var productLookupMode = (ResolverSettings.ProductLookupModeTypes)(byte)this.settings.FindValue("ProductLookupMode", 0);
                // True limits product scanning to this device's scope; false or a missing key
                // allows all devices.
                var productScope = this.settings.FindValue("NoProductScanOutsideSubscription", false) ? ResolverSettings.ProductScopes.DeviceOnly : ResolverSettings.ProductScopes.AllDevices;
                var acceptedCode = (ResolverSettings.AcceptedCodeTypes)this.settings.FindValue("AcceptedCodes", 0);
                var palletResolve = (ResolverSettings.PalletResolvingModes)this.settings.FindValue("PalletResolvingMode", 0);
                var palletEvent = (ResolverSettings.PalletResolvingForEvents)this.settings.FindValue("PalletResolvingForEvent", 0);

                // The result is cached until Refresh clears it.
                this.resolverSettings = ResolverSettings.GetDefault(productLookupMode, productScope, acceptedCode, palletResolve, palletEvent);
                return this.resolverSettings;
            }
        }

        public bool EnableUnlabelledItems => this.settings.FindValue("EnableUnlabelledItems", false);

        public bool Enable1D2DCheckBox => this.settings.FindValue("Enable1D2DCheckBox", false);

        /// <summary>
        /// This value is also narrowed through byte, like the product lookup mode.
        /// </summary>
        public ImplicitDisaggregationMode ImplicitDisaggregationMode => (ImplicitDisaggregationMode)(byte)this.settings.FindValue("ImplicitDisaggregationMode", 0);

        public int SsccExtensionDigit => this.settings.FindValue("SsccExtensionDigit", 0);

        /// <summary>
        /// Gets the setting or return '0' if it does not exist
        /// </summary>
        public string SsccCompanyPrefix
        {
            get
            {
                // An empty stored prefix is also replaced by "0", not only a missing one.
                var prefix = this.settings.FindValue("SsccCompanyPrefix", "0");

                return string.IsNullOrEmpty(prefix) ? "0" : prefix;
            }
        }

        public long SsccFirstSerial => this.settings.FindValue("SsccFirstSerial", 0L);

        public long SsccLastSerial => this.settings.FindValue("SsccLastSerial", 0L);

        public int SsccRangeSize => this.settings.FindValue("SsccRangeSize", 0);

        public long SsccCurrentIndex => this.settings.FindValue("SsccCurrentIndex", 0L);

        public bool EnableSsccManagement => this.settings.FindValue("SsccManagementEnable", false);

        /// <summary>
        /// Unlike the other flags, this defaults to true when the key is missing.
        /// </summary>
        public bool ManualCodeInput => this.settings.FindValue("ManualCodeInputEnabled", true);

        /// <summary>
        /// This is true when the device's feature list holds a feature with exactly this name; the
        /// comparison is case-sensitive.
        /// </summary>
        public bool IsSyrarexFeatureActivated => this.appContext.CurrentDevice.Features.Any(f => f.FeatureName == "Syrarex");

        public bool IsChinaFeatureActivated => this.appContext.CurrentDevice.Features.Any(f => f.FeatureName == "STMA");

        public string ParentItemValidationRegExp => this.settings.FindValue("ParentItemValidationRegExp", "");

        public bool PreventMultipleCodeActivation => this.settings.FindValue("PreventMultipleCodeActivation", false);

        public ProductSelectionMode ProductSelectionMode => (ProductSelectionMode)this.settings.FindValue("ProductSelectionMode", 0);

        /// <summary>
        /// CodeSettings builds this on demand and Refresh clears it; null means it must be rebuilt.
        /// </summary>
        private ResolverSettings resolverSettings = null;

        /// <summary>
        /// Each target type maps to its own boolean key, defaulting to false, and a target type
        /// without an entry returns false.
        /// </summary>
        public bool IsTransmissionTargetEnabled(TargetTypes targetType) =>
            targetType switch
            {
                TargetTypes.Inextrack => this.settings.FindValue("TransmissionTargetInextrackTpd", false),
                TargetTypes.Itrack => this.settings.FindValue("TransmissionTargetITrackDctaHub", false),
                TargetTypes.DctaHub => this.settings.FindValue("TransmissionTargetVault", false),
                TargetTypes.InextrackTracking => this.settings.FindValue("TransmissionTargetInextrackTracking", false),
                TargetTypes.SolvatiaEpcisOut => this.settings.FindValue("TransmissionTargetSolvatiaEpcisOut", false),
                _ => false
            };
    }
}
