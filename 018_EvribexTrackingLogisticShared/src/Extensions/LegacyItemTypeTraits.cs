/*
 * Maps each legacy item type to the code intent used by newer code. Quantity and Gtin types map to
 * unserialized, and SSCC types map to aggregation parent.
 */
using Evribex.Tracking.Logistic.Shared.Enums;

namespace Evribex.Tracking.Logistic.Shared.Extensions
{
    public static class LegacyItemTypeTraits
    {
        public static CodeIntent GetCodeIntent(this LegacyItemType legacyItemType)
        {
            return legacyItemType switch
            {
                LegacyItemType.QuantityItems => CodeIntent.Unserialized,
                LegacyItemType.SSCCItems => CodeIntent.AggregationParent,
                LegacyItemType.Gtin => CodeIntent.Unserialized,
                LegacyItemType.UnknownTrackedItem => CodeIntent.Unknown,
                _ => CodeIntent.Serialized,
            };
        }
    }
}
