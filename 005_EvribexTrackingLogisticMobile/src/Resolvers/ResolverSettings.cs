namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// How scanned codes are resolved: which codes are accepted, how products are looked up and in which scope, and
    /// when the content of a pallet (SSCC) is fetched from the server.
    /// </summary>
    public class ResolverSettings
    {
        public enum ProductLookupModeTypes : byte
        {
            GtinOnly,
            GtinAndSku,
            SkuOnly
        }

        /// <summary>
        /// Which products a scan accepts; AllDevices (the device setting's "scan outside the subscription")
        /// accepts any.
        /// </summary>
        public enum ProductScopes
        {
            Any,
            AllDevices = Any,
            DeviceOnly,
            Strict
        }

        public enum AcceptedCodeTypes
        {
            All,
            TPD,
            JALVEVO,
            JALVEVO_E2,
            SUPIOnly
        }

        public enum PalletResolvingModes
        {
            None,
            Automatic,
            Custom
        }

        public enum PalletResolvingForEvents
        {
            None,
            Aggregation,
            AggregationOnly,
            AllEvents
        }

        public enum AggregationScanModes
        {
            PalletMode,
            CaseMode
        }

        private ResolverSettings()
        {
        }

        /// <summary>
        /// A copy of the settings for one scan, in the given aggregation mode.
        /// </summary>
        public ResolverSettings(ResolverSettings settings, AggregationScanModes aggregationScanMode, bool forScan)
        {
            ProductLookupMode = settings.ProductLookupMode;
            ProductScope = settings.ProductScope;
            AcceptedCodes = settings.AcceptedCodes;
            PalletResolvingMode = settings.PalletResolvingMode;
            PalletResolvingForEvent = settings.PalletResolvingForEvent;
            AggregationScanMode = aggregationScanMode;
            ForScan = forScan;
        }

        public ProductLookupModeTypes ProductLookupMode { get; private set; }
        public ProductScopes ProductScope { get; private set; }
        public AcceptedCodeTypes AcceptedCodes { get; private set; }
        public PalletResolvingModes PalletResolvingMode { get; private set; }
        public PalletResolvingForEvents PalletResolvingForEvent { get; private set; }
        public AggregationScanModes AggregationScanMode { get; private set; }

        /// <summary>
        /// Whether these are the settings of one scan rather than the device's.
        /// </summary>
        public bool ForScan { get; private set; }

        public static ResolverSettings GetDefault(ProductLookupModeTypes productLookupMode, ProductScopes productScope,
            AcceptedCodeTypes acceptedCodes, PalletResolvingModes palletResolvingMode, PalletResolvingForEvents palletResolvingForEvent) =>
            new ResolverSettings
            {
                ProductLookupMode = productLookupMode,
                ProductScope = productScope,
                AcceptedCodes = acceptedCodes,
                PalletResolvingMode = palletResolvingMode,
                PalletResolvingForEvent = palletResolvingForEvent
            };

        public override bool Equals(object obj) =>
            obj is ResolverSettings other && other.ProductLookupMode == ProductLookupMode && other.ProductScope == ProductScope
            && other.AcceptedCodes == AcceptedCodes && other.PalletResolvingMode == PalletResolvingMode
            && other.PalletResolvingForEvent == PalletResolvingForEvent && other.AggregationScanMode == AggregationScanMode
            && other.ForScan == ForScan;

        public override int GetHashCode() =>
            System.HashCode.Combine(ProductLookupMode, ProductScope, AcceptedCodes, PalletResolvingMode, PalletResolvingForEvent, AggregationScanMode, ForScan);
    }
}
