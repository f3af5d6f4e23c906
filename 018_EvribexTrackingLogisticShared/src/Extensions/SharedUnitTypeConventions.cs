/*
 * Maps free-text unit type spellings onto a small set of canonical names, and leaves unrecognised
 * text as it was.
 */
namespace Evribex.Tracking.Logistic.Shared.Extensions
{
    public static class SharedUnitTypeConventions
    {
        public const string UnitTypeShippingCase = "Shipping Case";

        public const string UnitTypeMultiBundle = "Multi Bundle";

        public const string UnitTypeBundle = "Bundle";

        public const string UnitTypePack = "Pack";

        public const string UnitTypeWatch = "Watch";

        /// <summary>
        /// Gives in-assembly callers extension syntax on strings. It is safe on a null string
        /// because Normalize handles null.
        /// </summary>
        internal static string AsNormalizedUnitType(this string unitType) => Normalize(unitType);

        /// <summary>
        /// Lowercases with the invariant culture before matching, so "Cartons" becomes "cartons"
        /// and then "Bundle". Unmatched input such as "Tray" comes back in its original casing, and
        /// null returns null.
        /// </summary>
        public static string Normalize(string unitType)
            => unitType?.ToLowerInvariant() switch
            {
                "case" or "cases" or "shippingcase" or "shippingcases" or "shipping case" or "shipping cases" or "mastercase" or "mastercases" or "master case" or "master cases" => UnitTypeShippingCase,
                "multibundle" or "multi bundle" or "multi bundles" or "multibundles" => UnitTypeMultiBundle,
                "bundle" or "bundles" or "carton" or "cartons" or "outer" or "outers" => UnitTypeBundle,
                "pack" or "packs" or "packet" => UnitTypePack,
                "watch" => UnitTypeWatch,
                _ => unitType
            };
    }
}
