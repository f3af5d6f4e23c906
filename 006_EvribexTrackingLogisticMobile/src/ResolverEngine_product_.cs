using System;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Properties;

namespace Evribex.Tracking.Logistic.Mobile
{
    partial class ResolverEngine
    {
        public string UnknownProductCode => realm.GetUnknownProductCode();

        private RItem ProductResolver(RItemTypeDescriptor itemTypeDescriptor, ResolverResult rResult, ScanModes mode, ResolverSettings resolverSettings, string? productCode, string minimalSerializedCode)
        {
            //If the item already exists in DB, we don't recreate it but just update its product (if applicable)
            RItem item = realm.Find<RItem>(minimalSerializedCode);
            if (item != null) //Try to get more product info !!!
            {
                // The product is looked up again only when the stored item still shows the unknown
                // product. Items already linked to a product keep it, and only their display
                // fields are refreshed.
                if (item.ProductCode == "Unknown" ||
                    item.ProductDescription == null || item.ProductDescription.Equals(Resources.ItemResolver_UnknowProductCode, StringComparison.InvariantCultureIgnoreCase))
                {
                    RProduct prd = GetProduct(itemTypeDescriptor, rResult, resolverSettings, mode, productCode);

                    if (prd != null)
                    {
                        // A found product replaces every product field. The unit type from the
                        // scan, when present, takes precedence over the product's.
                        item.ProductCode = prd.ProductCode ?? "Unknown";
                        item.ProductCodeDisplay = BuildProductCode(prd);
                        item.ProductUnitType = (rResult.UnitType ?? prd.UnitTypeName);
                        item.ProductUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized(rResult.UnitType ?? prd.UnitTypeName);
                        // Dorvera cards carry no GTIN, so the product barcode is used instead.
                        item.ProductBarcode = itemTypeDescriptor.IsDorveraCard() ? prd.BarcodeNumber : rResult.GTIN;
                        item.ProductNbUnits = prd.NbUnits;
                        item.ProductBarcodeVariant = prd.BarcodeVariant;
                        item.ProductDescription = prd.Description ?? Resources.ItemResolver_UnknowProductCode;
                    }
                    else
                    {
                        item.ProductCodeDisplay = BuildProductCode(rResult.ProductCode, rResult.GTIN, rResult.BarcodeVariant);
                        if (string.IsNullOrEmpty(item.ProductUnitTypeLocalized) && !string.IsNullOrEmpty(item.ProductUnitType))
                        {
                            item.ProductUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized(item.ProductUnitType);
                        }
                    }
                }
                else
                {
                    item.ProductCodeDisplay = BuildProductCode(item.ProductCode, item.ProductBarcode, item.ProductBarcodeVariant);
                    if (string.IsNullOrEmpty(item.ProductUnitTypeLocalized) && !string.IsNullOrEmpty(item.ProductUnitType))
                    {
                        item.ProductUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized(item.ProductUnitType);
                    }
                }
                // Touched on every scan of an existing item, including when nothing else changed.
                item.LastUsedDateUtc = DateTimeOffset.UtcNow;
            }
            else
            {
                RProduct retProduct = GetProduct(itemTypeDescriptor, rResult, resolverSettings, mode, productCode);
                item = retProduct != null ? InstantiateKnownProductItem(itemTypeDescriptor, rResult, retProduct, minimalSerializedCode) : InstantiateUnkwonProductItem(itemTypeDescriptor, rResult, minimalSerializedCode);
            }

            return item;
        }

        private RItem InstantiateKnownProductItem(RItemTypeDescriptor itemTypeDescriptor, ResolverResult rResult, RProduct prd, string minimalSerializedCode)
        {
            // OriginalItemCode is stored only when it differs from the key. Example: an unlabelled
            // "00123" is stored as "123", and the two are equal, so null is stored.
            string originalCode = (this.IsUniqueCode(itemTypeDescriptor) ? rResult.OriginalItemCode : Helper.RemoveLeadingZero(rResult.OriginalItemCode));
            return new RItem()
            {
                ProductCode = prd.ProductCode ?? "Unknown",
                ProductCodeDisplay = BuildProductCode(prd),
                ItemTypeId = (byte)rResult.ItemType,
                ProductUnitType = (rResult.UnitType ?? prd.UnitTypeName),
                ProductUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized(rResult.UnitType ?? prd.UnitTypeName),
                ProductBarcode = itemTypeDescriptor.IsDorveraCard() ? prd.BarcodeNumber : rResult.GTIN,
                ItemCode = minimalSerializedCode,
                OriginalItemCode = minimalSerializedCode != originalCode ? originalCode : null,
                ProductNbUnits = prd.NbUnits,
                ProductBarcodeVariant = prd.BarcodeVariant,
                ProductDescription = prd.Description ?? Resources.ItemResolver_UnknowProductCode
            };
        }

        private bool IsUniqueCode(RItemTypeDescriptor itemTypeDescriptor)
        {
            return !itemTypeDescriptor.IsUnlabelled;
        }

        private RItem InstantiateUnkwonProductItem(RItemTypeDescriptor itemTypeDescriptor, ResolverResult rResult, string minimalSerializedCode)
        {
            if (rResult.ItemType == ItemType.TpdPack && rResult is TpdPackResolverResult tpdPackResult)
                return InstantiateUnkwonProductTpdPack(itemTypeDescriptor, tpdPackResult);

            // For a JALVEVOPallet the stored original code is the GTIN instead of the scanned
            // code.
            string originalCode = (!this.IsUniqueCode(itemTypeDescriptor)
                ? Helper.RemoveLeadingZero(rResult.OriginalItemCode) :
                (itemTypeDescriptor.Name == ItemType.JALVEVOPallet.ToString() ? rResult.GTIN : rResult.OriginalItemCode));
            return new RItem()
            {
                ProductCode = String.IsNullOrEmpty(rResult.ProductCode) ? "Unknown" : rResult.ProductCode,
                ProductCodeDisplay = BuildProductCode(rResult.ProductCode, rResult.GTIN, rResult.BarcodeVariant),
                ItemTypeId = (byte)rResult.ItemType,
                ProductUnitType = (rResult.UnitType ?? "Undefined"),
                ProductUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized(rResult.UnitType ?? "Undefined"),
                ProductBarcode = rResult.GTIN,
                ProductNbUnits = 1,
                ProductBarcodeVariant = rResult.BarcodeVariant,
                ProductDescription = Resources.ItemResolver_UnknowProductCode,
                ItemCode = minimalSerializedCode,
                OriginalItemCode = (minimalSerializedCode != originalCode ? originalCode : null)
            };
        }

        private RItem InstantiateUnkwonProductTpdPack(RItemTypeDescriptor itemTypeDescriptor, TpdPackResolverResult rResult)
        {
            // A TPD pack keeps the raw scanned code as its key instead of the minimal serialized
            // code, and stores no OriginalItemCode.
            return new RItem()
            {
                ProductCode = String.IsNullOrEmpty(rResult.ProductCode) ? "Unknown" : rResult.ProductCode,
                ProductCodeDisplay = BuildProductCode(rResult.ProductCode, rResult.GTIN, rResult.BarcodeVariant),
                ItemTypeId = (byte)rResult.ItemType,
                ProductUnitType = "Pack",
                ProductUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized("Pack"),
                ProductBarcode = rResult.GTIN,
                ProductBarcodeVariant = rResult.BarcodeVariant,
                ProductNbUnits = 1,
                ProductDescription = Resources.ItemResolver_UnknowProductCode + " - TPD Pack [" + rResult.IsoCountryCode+"]",
                ItemCode = rResult.OriginalItemCode,
            };
        }

        /// <summary>
        /// Clears product gtin cache to make sure fresh data is read from the DB. To be called when the Product table has been changed.
        /// </summary>
        public void ClearPaputAndGtinCaches()
        {
            cachedProducts.Clear();
            cachedGtins.Clear();
        }

        /// <summary>
        /// Get the key string used to save or retrieve the GTIN from the GTIN cache.
        /// The match for a product GTIN is done with at least 3 criteria.
        /// If one of these three criteria changes, the hash key changes which forces a new DB request into the product database.
        /// </summary>
        private string GetGtinKey(ResolverResult rResult)
        {
            // Plain concatenation with no separator, so different parts can give the same key.
            // Example: "AB" + "12" and "A" + "B12" both give "AB12".
            return rResult.ProductCode + rResult.GTIN + rResult.BarcodeVariant;
        }

        private RProduct GetProduct(RItemTypeDescriptor itemTypeDescriptor, ResolverResult rResult, ResolverSettings plm, ScanModes mode, string productCode)
        {
            // Without a GTIN and a product code, only code activation looks up a product, using
            // the product code the caller passed in.
            if (string.IsNullOrEmpty(rResult.GTIN) && string.IsNullOrEmpty(rResult.ProductCode))
            {
                if (mode != ScanModes.CodeActivation)
                    return null;

                return GetProductForCodeActivation(productCode);
            }


            string gtinKey = GetGtinKey(rResult);

            // if Gtin cache contains the key, a preceding selection was already made. Skip repeatable requests into DB and go on with the cached product or null as return value
            if (cachedGtins.Contains(gtinKey))
            {
                return GetProductFromCache(gtinKey);
            }

            RProduct retProduct = null;

            // Dorvera cards are always matched by product code and the card unit type, whatever
            // the lookup mode.
            if (itemTypeDescriptor.IsOfItemType(ItemType.DorveraCard))
            {
                retProduct = FindProductForDorveraCardCode(rResult.ProductCode);
            }
            else
            {
                // No GTIN means no lookup, unless the mode is SkuOnly.
                if (string.IsNullOrEmpty(rResult.GTIN) && plm.ProductLookupMode != ResolverSettings.ProductLookupModeTypes.SkuOnly)
                {
                    retProduct = null;
                }
                else if (plm.ProductLookupMode == ResolverSettings.ProductLookupModeTypes.GtinOnly || (plm.ProductLookupMode == ResolverSettings.ProductLookupModeTypes.GtinAndSku && string.IsNullOrEmpty(rResult.ProductCode)))
                {
                    retProduct = FindProductByGtin_01(rResult.GTIN, rResult.BarcodeVariant);
                }
                else if (plm.ProductLookupMode == ResolverSettings.ProductLookupModeTypes.GtinAndSku)
                {
                    retProduct = FindProductByGtinAndSku_01_240(rResult.GTIN, rResult.ProductCode, rResult.BarcodeVariant);
                }
                else if (plm.ProductLookupMode == ResolverSettings.ProductLookupModeTypes.SkuOnly)
                {
                    retProduct = FindProductBySkuOnly(rResult);
                }
            }

            // Save retrieved product or null in GTIN history
            // Add key to Gtin history and handle product caching if found
            SaveProductIntoCache(rResult, retProduct);
            return retProduct;
        }

        /// <summary>
        /// Gets the product for code activation by productCode, cached under a CODEACTIVATION GTIN key.
        /// </summary>
        private RProduct GetProductForCodeActivation(string productCode)
        {
            if (productCode == null)
            {
                return null;
            }

            // The fixed GTIN value keeps these cache keys apart from keys built from scanned
            // labels.
            ResolverResult rResult = new ResolverResult(ItemType.Regex)
            {
                ProductCode = productCode,
                GTIN = "CODEACTIVATION",
                BarcodeVariant = ""
            };

            string gtinKey = GetGtinKey(rResult);


            if (cachedGtins.Contains(gtinKey))
            {
                return GetProductFromCache(gtinKey);
            }

            RProduct retProduct = FindProductForCodeActivation(productCode);
            // Save retrieved product or null in GTIN history
            // Add key to Gtin history and handle product caching if found
            SaveProductIntoCache(rResult, retProduct);

            return retProduct;
        }

        /// <summary>
        /// Trys to get the product from the GTIN cache. Returns null if the product is not cached.
        /// </summary>
        /// <param name="gtinKey">Key to match a product</param>
        private RProduct GetProductFromCache(string gtinKey)
        {
            if (cachedGtins.Contains(gtinKey))
            {
                cachedProducts.TryGetValue(gtinKey, out RProduct retVal);
                return retVal;
            }
            return null;
        }

        /// <summary>
        /// Saves a product to the GTIN cache.
        /// </summary>
        private void SaveProductIntoCache(ResolverResult rResult, RProduct retProduct)
        {
            string gtinKey = GetGtinKey(rResult);
            cachedGtins.Add(gtinKey);
            // A product already cached under the key is never replaced.
            if (retProduct != null && !cachedProducts.ContainsKey(gtinKey))
            {
                // Add only existing products to the product caches
                cachedProducts.Add(gtinKey, retProduct);
            }
        }

        /// <summary>
        /// Find a product by GTIN and SKU.
        /// </summary>
        private RProduct FindProductByGtinAndSku_01_240(string gtinCode, string productCode, string barcodeVariant)
        {
            // Products are valid from the start of the current UTC day. Later-dated entries are
            // ignored until that day begins.
            var validDate = GetTodaysDate();

            var res = Products.Where(p =>
                p.ProductCode.Equals(productCode, StringComparison.OrdinalIgnoreCase) &&
                p.BarcodeNumber.Equals(gtinCode, StringComparison.OrdinalIgnoreCase) &&
                p.IsDeleted == false &&
                p.ValidFromDate <= validDate);

            // An empty variant does not filter, so any variant of the GTIN can match.
            if(!string.IsNullOrEmpty(barcodeVariant))
                res = res.Where(p => p.BarcodeVariant.Equals(barcodeVariant, StringComparison.OrdinalIgnoreCase));

            res = res.OrderByDescending(p => p.ValidFromDate)
                .ThenByDescending(p => p.ProductId); //Have the latest added product with specific SKU - this is run in case NOT multiple SKUs exist

            return res.FirstOrDefault();
        }

        private IQueryable<RProduct> Products => realm.All<RProduct>();

        /// <summary>
        /// Find a product by GTIN.
        /// </summary>
        private RProduct FindProductByGtin_01(string gtinCode, string barcodeVariant)
        {
            //1. Attempt to find product based on GTIN only
            var validDate = GetTodaysDate();

            var res = Products.Where(p =>
                       p.BarcodeNumber.Equals(gtinCode, StringComparison.OrdinalIgnoreCase) &&
                       p.IsDeleted == false &&
                       p.ValidFromDate <= validDate);

            if (!string.IsNullOrEmpty(barcodeVariant))
                res = res.Where(p => p.BarcodeVariant.Equals(barcodeVariant, StringComparison.OrdinalIgnoreCase));

            var retProduct = 
                res.OrderByDescending(p => p.ValidFromDate)
                     .ThenByDescending(p => p.ProductId) //Have the latest added product for this GTIN
                     .FirstOrDefault();

            return retProduct;
        }

        private RProduct FindProductBySkuOnly(ResolverResult rResult)
        {
            //No GTIN on label, we search by product SKU
            if (string.IsNullOrEmpty(rResult.ProductCode))
            {
                return null;
            }

            var validDate = GetTodaysDate();

            var res = Products.Where(p =>
                    p.ProductCode.Equals(rResult.ProductCode, StringComparison.OrdinalIgnoreCase) &&
                    p.IsDeleted == false &&
                    p.ValidFromDate <= validDate);

            // A null unit type matches any unit. An empty string would only match an empty unit
            // name.
            if (rResult.UnitType != null)
                res = res.Where(p => p.UnitTypeName.Equals(rResult.UnitType, StringComparison.OrdinalIgnoreCase));

            return res.OrderByDescending(p => p.ValidFromDate)
                      .ThenByDescending(p => p.ProductId) //Have the latest added product for this SKU
                      .FirstOrDefault();
        }

        private RProduct FindProductForCodeActivation(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
            {
                return null;
            }

            var validDate = GetTodaysDate();

            var res = Products.Where(p =>
                    p.ProductCode.Equals(productCode, StringComparison.OrdinalIgnoreCase) &&
                    p.IsDeleted == false &&
                    p.ValidFromDate <= validDate);

            return res.OrderByDescending(p => p.ValidFromDate)
                      .ThenByDescending(p => p.ProductId) //Have the latest added product for this SKU
                                    .ThenBy(p => p.NbUnits) //Try consider smallest nbunits first
                      .FirstOrDefault();
        }

        private RProduct FindProductForDorveraCardCode(string productCode)
        {
            if (string.IsNullOrEmpty(productCode))
            {
                return null;
            }

            var validDate = GetTodaysDate();

            var res = Products.Where(p =>
                    p.ProductCode.Equals(productCode, StringComparison.OrdinalIgnoreCase) &&
                    p.UnitTypeName.Equals("Carte", StringComparison.OrdinalIgnoreCase) &&
                    p.IsDeleted == false &&
                    p.ValidFromDate <= validDate);

            return res.OrderByDescending(p => p.ValidFromDate)
                      .ThenByDescending(p => p.ProductId) //Have the latest added product for this SKU
                      .FirstOrDefault();
        }

        private DateTimeOffset GetTodaysDate()
        {
            // UTC midnight today. Example: 2024-05-03T22:10Z gives 2024-05-03T00:00Z.
            return new DateTimeOffset(DateTimeOffset.UtcNow.Year, DateTimeOffset.UtcNow.Month, DateTimeOffset.UtcNow.Day, 0, 0, 0, TimeSpan.Zero);
        }

        /// <summary>
        /// Builds the product code for display. Includes barcode number if available.
        /// </summary>
        public string BuildProductCode(string productCode, string gtin, string gtinVariant)
        {
            string gtinDisplay = BuildGtinDisplay(gtin, gtinVariant);

            if (!String.IsNullOrEmpty(productCode))
            {
                // "SKUONLY" is never shown, so such products display only their product code.
                if (!String.IsNullOrEmpty(gtinDisplay) && !string.Equals(gtinDisplay, "SKUONLY", StringComparison.OrdinalIgnoreCase))
                    return productCode + " | " + gtinDisplay;
                else
                    return productCode;
            }
            else
                return gtinDisplay;
        }

        /// <summary>
        /// Builds the product code for display. Includes barcode number if available.
        /// </summary>
        /// <param name="product">The Product</param>
        /// <returns>The product code display value</returns>
        public string BuildProductCode(RProduct product)
        {
            // A product with ProductId -1 is displayed as unknown.
            if (product != null && product.ProductId != -1)
            {
                return BuildProductCode(product.ProductCode, product.BarcodeNumber, product.BarcodeVariant);
            }
            return Resources.ItemResolver_UnknowProductCode;
        }

        private string BuildGtinDisplay(string gtin, string gtinVariant)
        {
            string gtinDisplay = string.Empty;

            if (!string.IsNullOrEmpty(gtin))
            {
                if (!string.IsNullOrEmpty(gtinVariant))
                {
                    // Example: GTIN "0123" with variant "A" is displayed as "0123.A".
                    gtinDisplay = gtin + "." + gtinVariant;
                }
                else
                {
                    gtinDisplay = gtin;
                }
            }
            return gtinDisplay;
        }
    }
}
