/*
 * Builds the code-counting groups for a scan operation from a document's tracked items and, when
 * given, its ordered product lines. Both constructors first run the shared base constructor, then
 * call InitializeCodeGroupsByGtin or InitializeCodeGroups. Any exception is logged and shown in a
 * message box instead of propagating, so the view model may be left partly filled. With an order,
 * per-GTIN ordered and tracked unit totals go into _orderedProductUnits, with an Unknown bucket
 * for tracked items that match no ordered GTIN, and every ordered unit is expanded into its own
 * RItem.
 */
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.UI;
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// ViewModel.CodeCounter class provides code group counts.
    /// </summary>
    public partial class CodeCounterViewModel : BasePageViewModel
    {
        /// <summary>
        /// Constructor for ViewModel.CodeCounter class with list of Ordered products. 
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="trackedItems">The tracked items.</param>
        /// <param name="orderedProducts">The ordered products.</param>
        /// <param name="container">The container.</param>
        /// <param name="scannerManager">The scanner manager.</param>
        public CodeCounterViewModel(RDocument document, ScanModes mode, List<RItem> trackedItems, List<PickingDefinition> orderedProducts, ScanOperationViewModel container, IScannerManager scannerManager) : this(document, mode, container, scannerManager)
        {
            try
            {
                realm = document.Realm;
                // Ordered lines without a GTIN are skipped, and the rest are grouped by GTIN with
                // quantities summed and alternate codes merged. For example, two lines for one
                // GTIN with q 3 and 2 give OrderedUnits 5. A null order list yields an empty
                // dictionary.
                _orderedProductUnits = orderedProducts?.Where(p => p.gtin != null).GroupBy(p => p.gtin).ToDictionary(grp => grp.Key, grp => new ProductQuantity() { OrderedUnits = grp.Sum(p => p.q), TrackedUnits = 0, AlternateProductCodes = grp.Where(P => P.alt != null).SelectMany(p => p.alt).ToList() })
                    ?? new Dictionary<string, ProductQuantity>();

                // The Unknown bucket's ordered count is the number of order lines, not their
                // quantities: four lines give 4, and a null list gives 1. It is not added when an
                // ordered GTIN is literally Unknown.
                if (!_orderedProductUnits.ContainsKey("Unknown"))
                {
                    _orderedProductUnits.Add("Unknown", new ProductQuantity() { OrderedUnits = orderedProducts?.Count ?? 1 });
                }

                _orderedProductItems = new List<RItem>();

                if (orderedProducts != null)
                {
                    // Each GTIN line becomes q separate single-unit items. q is truncated to int,
                    // and a negative value makes Enumerable.Range throw, which the catch below
                    // handles.
                    foreach (var dq in orderedProducts)
                    {
                        if (dq.gtin != null)
                        {
                            // Picks the non-deleted product with the latest ValidFromDate for this
                            // barcode, breaking ties by the highest product code.
                            var product = Realm.All<RProduct>().Where(p => p.BarcodeNumber == dq.gtin && !p.IsDeleted)
                                .OrderByDescending(p => p.ValidFromDate)
                                .ThenByDescending(p => p.ProductCode).FirstOrDefault();

                            if (product == null)
                            {
                                // No product in the database for this GTIN, so the placeholders
                                // keep the barcode but carry Unknown and Undefined product fields
                                // with one unit each.
                                _orderedProductItems.AddRange(Enumerable.Range(0, (int)dq.q).Select(i => new RItem
                                {
                                    ProductBarcode = dq.gtin,
                                    ProductCode = "Unknown",
                                    ProductCodeDisplay = ResolverEngine.BuildProductCode("Unknown", string.Empty, string.Empty),
                                    ProductUnitType = "Undefined",
                                    ProductDescription = "Undefined",
                                    ProductNbUnits = 1,
                                    ProductUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized("Undefined")
                                }));
                            }
                            else
                            {
                                _orderedProductItems.AddRange(Enumerable.Range(0, (int)dq.q).Select(i => new RItem
                                {
                                    ProductBarcode = product.BarcodeNumber,
                                    ProductUnitType = product.UnitTypeName,
                                    ProductUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized(product.UnitTypeName),
                                    ProductCode = product.ProductCode,
                                    ProductCodeDisplay = ResolverEngine.BuildProductCode(product),
                                    ProductBarcodeVariant = product.BarcodeVariant,
                                    ProductDescription = product.Description,
                                    ProductNbUnits = product.NbUnits
                                }));
                            }
                        }
                    }
                }

                // A null trackedItems list throws here and ends in the catch. Only items that
                // IsProductTracked accepts are counted. A match on the item's barcode adds its
                // full Quantity; otherwise the Unknown bucket grows by exactly 1 whatever the
                // quantity.
                foreach (var i in trackedItems)
                {
                    if (IsProductTracked(i.ProductCode, i.ProductBarcode))
                    {
                        if (TryGetOrderedProductUnitsByProductCode(i.ProductBarcode, out var productUnits))
                        {
                            productUnits.TrackedUnits += i.Quantity;
                        }
                        else
                        {
                            _orderedProductUnits["Unknown"].TrackedUnits += 1;
                        }
                    }
                }

                InitializeCodeGroupsByGtin(_orderedProductItems, trackedItems);
            }
            catch (Exception ex)
            {
                // Fields assigned before the failure, such as a partly built _orderedProductUnits,
                // stay as they are.
                Logger.LogError(ex, nameof(CodeCounterViewModel) + ":contructor:4");
                UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.ScanOperation_GenericErrorDescription, Resources.Button_Close, 3000);
            }
        }

        /// <summary>
        /// Constructor for ViewModel.CodeCounter class without list of Ordered products. 
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="mode">The mode.</param>
        /// <param name="trackedItems">The tracked items.</param>
        /// <param name="container">The container.</param>
        /// <param name="scannerManager">The scanner manager.</param>
        public CodeCounterViewModel(RDocument document, ScanModes mode, List<RItem> trackedItems, ScanOperationViewModel container, IScannerManager scannerManager) : this(document, mode, container, scannerManager)
        {
            try
            {
                // Passing null skips the ordered-products branch, so groups come only from the
                // tracked items.
                InitializeCodeGroups(null, trackedItems);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, nameof(CodeCounterViewModel) + ":contructor:5");
                UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.ScanOperation_GenericErrorDescription, Resources.Button_Close, 3000);
            }
        }

        private void InitializeCodeGroups(List<RItem> orderedItems, List<RItem> trackedItems)
        {
            // QuantitiesKnown is set only when ordered items exist; otherwise it keeps its prior
            // value.
            if (!orderedItems.IsNullOrEmpty())
            {
                QuantitiesKnown = true;

                // Groups ordered units by barcode, code and unit type so that each code group's
                // items can be found again below.
                var grouped = orderedItems.GroupBy(ordered => new { ordered.ProductBarcode, ordered.ProductCode, ordered.ProductUnitType })
                    .Select(grp => new { grp.Key.ProductBarcode, grp.Key.ProductCode, grp.Key.ProductUnitType, Items = grp.ToList() });

                // Anonymous types compare by value, so Distinct leaves one row per combination of
                // barcode, variant, code, unit type and unit count.
                var unitTypes = orderedItems.Select(oi => new { oi.ProductBarcode, oi.ProductBarcodeVariant, oi.ProductCode, oi.ProductUnitType, oi.ProductNbUnits })
                    .Distinct()
                    .ToList();

                var opCodes = unitTypes.Select(op => op.ProductCode).ToList();

                var products = Realm.All<RProduct>().ToListHackP1().Where(p => opCodes.Contains(p.ProductCode) && !p.IsDeleted);

                // Left outer join on code and unit type name: an ordered row with no matching
                // product keeps pr null and falls back to its own code, barcode and an
                // unknown-product description. Sorting by ValidFromDate descending puts the newest
                // product versions first and unmatched rows last.
                var codeUnitTypes = unitTypes.GroupJoin(products,
                  op => new { op.ProductCode, op.ProductUnitType },
                  pr => new { ProductCode = pr.ProductCode, ProductUnitType = pr.UnitTypeName },
                  (op, ljpr) => new { op, ljpr })
                  .SelectMany(a => a.ljpr.DefaultIfEmpty(), (a, pr) => new { a, pr })
                  .OrderByDescending(a => a.pr?.ValidFromDate)
                  .Select(a => new ProductUnitType()
                  {
                      ProductCode = a.pr?.ProductCode ?? a.a.op.ProductCode ?? "Unknown",
                      BarcodeNumber = a.pr?.BarcodeNumber ?? a.a.op.ProductBarcode,
                      ProductCodeDisplay = a.pr != null ? ResolverEngine.BuildProductCode(a.pr) : ResolverEngine.BuildProductCode(a.a.op.ProductCode, a.a.op.ProductBarcode, a.a.op.ProductBarcodeVariant),
                      ProductDescription = a.pr != null ? a.pr.Description : Resources.ItemResolver_UnknowProductCode,
                      UnitTypeName = a.a.op.ProductUnitType,
                      ProductNbUnits = a.a.op.ProductNbUnits
                  }).Distinct();

                foreach (var productUnitType in codeUnitTypes)
                {
                    // Matches on the joined row's barcode, which comes from the product whenever
                    // one matched. If that barcode differs from the ordered items' barcode, items
                    // is empty and the group's quantity is 0.
                    var items = grouped.Where(f => f.ProductBarcode == productUnitType.BarcodeNumber && f.ProductCode == productUnitType.ProductCode && f.ProductUnitType == productUnitType.UnitTypeName)
                          .SelectMany(x => x.Items).ToList();

                    // Alternate codes are the mapping entries whose master code equals this
                    // product code, ignoring case.
                    var alternateProductCodes = Realm.All<RProductMapping>().Where(pm => pm.MasterProductCode.Equals(productUnitType.ProductCode, StringComparison.OrdinalIgnoreCase)).ToList().Select(pm => pm.AlternateProductCode).ToList();

                    var group = AddGroup(new CodeGroup
                    (this, productUnitType.ProductNbUnits, productUnitType.UnitTypeName, ResourceHelper.GetUnitTypeLocalized(productUnitType.UnitTypeName), items.Sum(i => i.Quantity))
                    {
                        ProductDescription = productUnitType.ProductDescription,
                        ProductCodeDisplay = productUnitType.ProductCodeDisplay,
                        ProductCode = productUnitType.ProductCode,
                        AlternateProductCodes = alternateProductCodes,
                        Gtin = productUnitType.BarcodeNumber,
                        OrderedItems = orderedItems ?? new List<RItem>(),
                        DeliveryNoteComment = GetDeliveryNoteComment(productUnitType.ProductCode)
                    });

                    // Narrows OrderedItems from the whole ordered list to only this group's items.
                    group.OrderedItems = items;
                }

                UpdateSimpleTotals(0);
            }
            // Add every scanned product that has not already been included in the main data grid (because the customer could not provide a file containing IGTIN)
            foreach (var item in trackedItems.EmptyIfNull())
            {
                // Unknown-product items with a non-empty code display the raw code; a null code
                // also passes this test and so displays as null. All other items get a display
                // code built from code, barcode and variant.
                if (item.ProductDescription != null && item.ProductDescription.Equals(Resources.ItemResolver_UnknowProductCode, StringComparison.OrdinalIgnoreCase) && item.ProductCode != string.Empty)
                {
                    item.ProductCodeDisplay = item.ProductCode;
                }
                else
                {
                    item.ProductCodeDisplay = ResolverEngine.BuildProductCode(item.ProductCode, item.ProductBarcode, item.ProductBarcodeVariant);
                }

                // Keeps an already localized unit type and fills it only when it is missing.
                if (string.IsNullOrEmpty(item.ProductUnitTypeLocalized))
                {
                    item.ProductUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized(item.ProductUnitType);
                }

                InitializeDisplay(item);
            }
            // Runs once, after all tracked items have been prepared.
            RefreshGroupList();

            // Counter quantities are initialized only in packing mode or when the context reports
            // ordered quantities.
            if (AppContext.CodeCountingMode == CodeCountingModes.Packing || AppContext.HasOrderedQuantites)
            {
                InitializeCounterQuantities();
            }
        }
    }
}
