/*
 * Realm query helpers for product data, plus a Realm-stored code-format record. The extensions
 * look up objects by a nullable key and cache the code of the product whose id is -1. They also
 * group non-deleted product rows by product code and customer code into definitions, building each
 * barcode list from every row's barcode number and variant. RCodeFormat's key combines a format id
 * and a country code through BuildKey.
 */
using System.Collections.Generic;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public static class ProductExtensions
    {
        /// <summary>
        /// Filled on the first call to GetUnknownProductCode and then shared across all realms;
        /// nothing resets it.
        /// </summary>
        private static string unknownProductCode;

        /// <summary>
        /// Returns null without querying when no key is given.
        /// </summary>
        public static T GetOrDefault<T>(this Realms.Realm realm, long? primaryKey) where T : Realms.RealmObject
        {
            if (!primaryKey.HasValue)
            {
                return null;
            }

            return realm.Find<T>(primaryKey.Value);
        }

        public static string GetUnknownProductCode(this Realms.Realm realm)
        {
            if (unknownProductCode == null)
            {
                // Falls back to "Unknown" when no row has ProductId -1 or that row's code is null.
                // The fallback is cached too, so a row added later is never picked up.
                unknownProductCode = realm.All<RProduct>().FirstOrDefault(p => p.ProductId == -1)?.ProductCode ?? "Unknown";
            }
            return unknownProductCode;
        }

        /// <summary>
        /// Scalar fields come from each group's first row, while Barcodes gets one entry per row,
        /// duplicates included. For example, two rows for code A and customer C with barcodes
        /// "123"/"1" and "456"/null give Barcodes ["123.1", "456"].
        /// </summary>
        public static IEnumerable<ProductDefinition> FindAllProductDefinitions(this Realms.Realm realm) => 
            realm.All<RProduct>().Where(p => !p.IsDeleted).ToListHackP1()
                            .GroupBy(p => new { p.ProductCode, p.CustomerCode })
                            .Select(grp => new ProductDefinition
                            {
                                ProductId = grp.First().ProductId,
                                ProductCode = grp.Key.ProductCode,
                                CustomerCode = grp.Key.CustomerCode,
                                Description = grp.First().Description,
                                DesignMarketCode = grp.First().DesignMarketCode,
                                DesignMarketDescription = grp.First().DesignMarketDescription,
                                Barcodes = grp.Select(p => BuildGtinDisplay(p.BarcodeNumber, p.BarcodeVariant)).ToList()
                            });

        /// <summary>
        /// When the code exists under several customer codes, only the first group is returned;
        /// with no match the result is null.
        /// </summary>
        public static ProductDefinition FindProductDefinitions(this Realms.Realm realm, string productCode) =>
            realm.All<RProduct>().Where(p => p.ProductCode == productCode && !p.IsDeleted).ToListHackP1()
                            .GroupBy(p => new { p.ProductCode, p.CustomerCode })
                            .Select(grp => new ProductDefinition
                            {
                                ProductId = grp.First().ProductId,
                                ProductCode = grp.Key.ProductCode,
                                CustomerCode = grp.Key.CustomerCode,
                                Description = grp.First().Description,
                                DesignMarketCode = grp.First().DesignMarketCode,
                                DesignMarketDescription = grp.First().DesignMarketDescription,
                                Barcodes = grp.Select(p => BuildGtinDisplay(p.BarcodeNumber, p.BarcodeVariant)).ToList()
                            })
                            .FirstOrDefault();

        /// <summary>
        /// "123" and "4" give "123.4". An empty gtin yields an empty string even when a variant is
        /// set.
        /// </summary>
        private static string BuildGtinDisplay(string gtin, string gtinVariant)
        {
            if (!string.IsNullOrEmpty(gtin))
            {
                if (!string.IsNullOrEmpty(gtinVariant))
                {
                    return $"{gtin}.{gtinVariant}";
                }
                else
                {
                    return gtin;
                }
            }
            return string.Empty;
        }

    }

    [Realms.Preserve(AllMembers = true)]
    public class RCodeFormat : Realms.RealmObject
    {
        /// <summary>
        /// For example, 5 and "GB" give "5_GB".
        /// </summary>
        public static string BuildKey(int codeFormatId, string countryIso2) => $"{codeFormatId}_{countryIso2}";

        [Realms.PrimaryKey]
        public string Pk { get; set;} = "DefaultKey";

        public int CodeFormatId {get;set;}

        public string IsoCountryCode {get;set;}

        public string RegularExpression {get;set;}

        public bool IsDeleted {get;set;}
    }
}
