/*
 * Keeps the code counter's per-unit-type totals in step with the scanned codes held in _groups,
 * and checks scanned items against ordered quantities. UpdateQuantitiesTotals recounts one unit
 * type through CountTrackedQuantities. It stores the result in the matching counter and raises
 * change notifications for the counter, its visibility flag, its ordered value and a font color.
 * That color compares the count with the ordered quantities in AppContext.
 * InitializeCounterQuantities fills every counter at once, while the two validation methods add
 * tracked units to a caller-supplied dictionary of ProductQuantity entries and report errors
 * through ref parameters.
 */
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.UI;
using Realms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class CodeCounterViewModel : BasePageViewModel, IDisposable
    {
        /// <summary>
        /// Recounts the given unit type and pushes the total into the matching counter. The case,
        /// bundle and pack branches act only when the count changed. In every branch the visibility
        /// flag is re-raised only when the new count is 0 or 1, so larger counts skip that
        /// notification.
        /// </summary>
        private void UpdateQuantitiesTotals(string productUnitType)
        {
            int newQuantity = CountTrackedQuantities(productUnitType);

            if (productUnitType.IsShippingCase())
            {
                if (CodeCounterCasesValue != newQuantity)
                {
                    CodeCounterCasesValue = newQuantity;
                    if (CodeCounterCasesValue <= 1)
                        RaisePropertyChanged(nameof(IsCounterByCaseVisible));
                    RaisePropertyChanged(nameof(OrderedCasesValue));
                    // Green when the count equals the ordered quantity, red when ordered
                    // quantities exist and the count exceeds it, otherwise black. With 10 ordered,
                    // a count of 10 is green, 11 is red and 9 is black. Black is raised only if
                    // the color was not already black.
                    if (CodeCounterCasesValue == AppContext.CurrentOrderedCasesQuantity)
                    {
                        CodeCounterCasesFontColor = Color.Green;
                        RaisePropertyChanged(nameof(CodeCounterCasesFontColor));
                    }
                    else if (AppContext.HasOrderedQuantites && CodeCounterCasesValue > AppContext.CurrentOrderedCasesQuantity)
                    {
                        CodeCounterCasesFontColor = Color.Red;
                        RaisePropertyChanged(nameof(CodeCounterCasesFontColor));
                    }
                    else if (CodeCounterCasesFontColor != Color.Black)
                    {
                        CodeCounterCasesFontColor = Color.Black;
                        RaisePropertyChanged(nameof(CodeCounterCasesFontColor));
                    }
                }
            }
            else if (productUnitType.IsBundle())
            {
                if (CodeCounterBundlesValue != newQuantity)
                {
                    CodeCounterBundlesValue = newQuantity;
                    if (CodeCounterBundlesValue <= 1)
                        RaisePropertyChanged(nameof(IsCounterByBundleVisible));
                    RaisePropertyChanged(nameof(OrderedBundlesValue));
                    // Same color rule as for cases, compared with the ordered bundle quantity.
                    if (CodeCounterBundlesValue == AppContext.CurrentOrderedBundlesQuantity)
                    {
                        CodeCounterBundlesFontColor = Color.Green;
                        RaisePropertyChanged(nameof(CodeCounterBundlesFontColor));
                    }
                    else if (AppContext.HasOrderedQuantites && CodeCounterBundlesValue > AppContext.CurrentOrderedBundlesQuantity)
                    {
                        CodeCounterBundlesFontColor = Color.Red;
                        RaisePropertyChanged(nameof(CodeCounterBundlesFontColor));
                    }
                    else if (CodeCounterBundlesFontColor != Color.Black)
                    {
                        CodeCounterBundlesFontColor = Color.Black;
                        RaisePropertyChanged(nameof(CodeCounterBundlesFontColor));
                    }
                }
            }
            else
            {
                // The pallet counter is assigned and notified on every call, without comparing to
                // the previous value, and has no font color or ordered value.
                if (productUnitType.IsPallet())
                {
                    CodeCounterPalletsValue = newQuantity;
                    if (CodeCounterPalletsValue <= 1)
                        RaisePropertyChanged(nameof(IsCounterByPalletVisible));
                    RaisePropertyChanged(nameof(CodeCounterPalletsValue));
                }
                else if (productUnitType.IsPack())
                {
                    if (CodeCounterUnitsValue != newQuantity)
                    {
                        CodeCounterUnitsValue = newQuantity;
                        if (CodeCounterUnitsValue <= 1)
                            RaisePropertyChanged(nameof(IsCounterByPackVisible));
                        RaisePropertyChanged(nameof(OrderedPacksValue));

                        // Same color rule as for cases, compared with the ordered unit quantity.
                        if (CodeCounterUnitsValue == AppContext.CurrentOrderedUnitsQuantity)
                        {
                            CodeCounterUnitsFontColor = Color.Green;
                            RaisePropertyChanged(nameof(CodeCounterUnitsFontColor));
                        }
                        else if (AppContext.HasOrderedQuantites && CodeCounterUnitsValue > AppContext.CurrentOrderedUnitsQuantity)
                        {
                            CodeCounterUnitsFontColor = Color.Red;
                            RaisePropertyChanged(nameof(CodeCounterUnitsFontColor));
                        }
                        else if (CodeCounterUnitsFontColor != Color.Black)
                        {
                            CodeCounterUnitsFontColor = Color.Black;
                            RaisePropertyChanged(nameof(CodeCounterUnitsFontColor));
                        }
                    }
                }
                else if (CodeCounterUndeterminedValue != newQuantity)
                {
                    CodeCounterUndeterminedValue = newQuantity;
                    RaisePropertyChanged(nameof(CodeCounterUndeterminedValue));
                    RaisePropertyChanged(nameof(HasUndetermined));
                }
            }
        }

        /// <summary>
        /// Returns 0 when _groups is null. There is no pallet branch, so a pallet type falls
        /// through to the undetermined count, which matches ProductUnitType against the given
        /// string.
        /// </summary>
        private int CountTrackedQuantities(string productUnitType)
        {
            if (_groups == null) return 0;

            if (productUnitType.IsShippingCase())
            {
                return CountTrackedCaseQuantities(_groups);
            }
            else if (productUnitType.IsBundle())
            {
                return CountTrackedBundleQuantities(_groups);
            }
            else if (productUnitType.IsPack())
            {
                return CountTrackedPackQuantities(_groups);
            }
            else return CountTrackedUndeterminedQuantities(_groups, productUnitType);
        }

        /// <summary>
        /// Sets all five counters straight from _groups and leaves them unchanged when _groups is
        /// null. It raises no notifications itself, and the undetermined counter is counted for the
        /// literal type "Undefined".
        /// </summary>
        private void InitializeCounterQuantities()
        {
            if (_groups == null) return;

            CodeCounterCasesValue = CountTrackedCaseQuantities(_groups);
            CodeCounterBundlesValue = CountTrackedBundleQuantities(_groups);
            CodeCounterUnitsValue = CountTrackedPackQuantities(_groups);
            CodeCounterPalletsValue = CountTrackedPalletQuantities(_groups);
            CodeCounterUndeterminedValue = CountTrackedUndeterminedQuantities(_groups, "Undefined");
        }

        /// <summary>
        /// Sums, over all groups, the codes that are pallets. Groups whose Codes is null add
        /// nothing, and an empty group list gives 0.
        /// </summary>
        private int CountTrackedPalletQuantities(List<CodeGroup> groups)
        {
            int quantity = 0;
            foreach (CodeGroup group in groups)
            {
                if (group.Codes != null)
                {
                    int count = group.Codes.Count((x) => x.IsPallet());
                    quantity = quantity + count;
                }
            }
            return quantity;
        }

        /// <summary>
        /// Same summing pattern as the pallet count, for shipping-case codes.
        /// </summary>
        private int CountTrackedCaseQuantities(List<CodeGroup> groups)
        {
            int quantity = 0;
            foreach (CodeGroup group in groups)
            {
                if (group.Codes != null)
                {
                    int count = group.Codes.Count((x) => x.IsShippingCase());
                    quantity = quantity + count;
                }
            }
            return quantity;
        }

        /// <summary>
        /// Same summing pattern, for bundle codes.
        /// </summary>
        private int CountTrackedBundleQuantities(List<CodeGroup> groups)
        {
            int quantity = 0;
            foreach (CodeGroup group in groups)
            {
                if (group.Codes != null)
                {
                    int count = group.Codes.Count((x) => x.IsBundle());
                    quantity = quantity + count;
                }
            }
            return quantity;
        }

        /// <summary>
        /// Same summing pattern, for pack codes; the result feeds the units counter.
        /// </summary>
        private int CountTrackedPackQuantities(List<CodeGroup> groups)
        {
            int quantity = 0;
            foreach (CodeGroup group in groups)
            {
                if (group.Codes != null)
                {
                    int count = group.Codes.Count((x) => x.IsPack());
                    quantity = quantity + count;
                }
            }
            return quantity;
        }

        /// <summary>
        /// Matches ProductUnitType with an ordinal case-insensitive comparison, so "undefined" and
        /// "Undefined" count alike.
        /// </summary>
        private int CountTrackedUndeterminedQuantities(List<CodeGroup> groups, string unitType)
        {
            int quantity = 0;
            foreach (CodeGroup group in groups)
            {
                if (group.Codes != null)
                {
                    int count = group.Codes.Count((x) => x.ProductUnitType.Equals(unitType, StringComparison.OrdinalIgnoreCase));
                    quantity = quantity + count;
                }
            }
            return quantity;
        }

        /// <summary>
        /// Validates one scanned item by product code. Untracked products and the code "Unknown"
        /// are rejected as unexpected items. Otherwise the ordered entry is found by direct key
        /// first, then by the first entry listing the code among its AlternateProductCodes. On
        /// success its TrackedUnits grows, so later calls with the same dictionary see the running
        /// total.
        /// </summary>
        private void ValidateItemCodeForOrderInfo(Dictionary<string, ProductQuantity> cloneOrderedProductUnits, RItem currentCode, int quantity, string productDesc, ref bool trackingError, ref string trackingErrorMessageBody)
        {
            if (!IsProductTracked(currentCode.ProductCode, currentCode.ProductBarcode) || currentCode.ProductCode.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
            {
                trackingError = true;
                trackingErrorMessageBody = string.Format(Resources.CodeGroup_UnexpectedItemBody, currentCode.DisplayItemCode);
                return;
            }

            // Only a non-deleted product with the same code and unit type name counts; if none
            // exists the item is treated as one unit.
            RProduct fullProductInfo = Realm.All<RProduct>().FirstOrDefault(p => p.ProductCode == currentCode.ProductCode && p.UnitTypeName == currentCode.ProductUnitType && !p.IsDeleted);
            if (fullProductInfo != null)
            {
                // Converts to base units. With NbUnits 6 and quantity 2 this is 12. With 20
                // ordered and 10 already tracked, 10 + 12 = 22 exceeds 20 and the limit error is
                // set.
                int totalQuantity = fullProductInfo.NbUnits * quantity;

                var orderedProduct = cloneOrderedProductUnits.ContainsKey(currentCode.ProductCode)
                    ? cloneOrderedProductUnits[currentCode.ProductCode]
                    : cloneOrderedProductUnits.Values.FirstOrDefault(pq => pq.AlternateProductCodes?.Contains(currentCode.ProductCode) ?? false);

                if (orderedProduct.OrderedUnits < orderedProduct.TrackedUnits + totalQuantity)
                {
                    trackingError = true;
                    trackingErrorMessageBody = string.Format(Resources.CodeGroup_QuantityReachBody, productDesc);
                    return;
                }
                else
                {
                    // The running total grows by NbUnits times the item's own Quantity.
                    orderedProduct.TrackedUnits = orderedProduct.TrackedUnits + (fullProductInfo.NbUnits * currentCode.Quantity);
                }
            }
            else if (!currentCode.ProductCode.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
            {
                var orderedProduct = cloneOrderedProductUnits.ContainsKey(currentCode.ProductCode)
                    ? cloneOrderedProductUnits[currentCode.ProductCode]
                    : cloneOrderedProductUnits.Values.FirstOrDefault(pq => pq.AlternateProductCodes?.Contains(currentCode.ProductCode) ?? false);

                // Without a product record the limit check assumes a single unit.
                if (orderedProduct.OrderedUnits < orderedProduct.TrackedUnits + 1)
                {
                    trackingError = true;
                    trackingErrorMessageBody = string.Format(Resources.CodeGroup_QuantityReachBody, productDesc);
                    return;
                }
                else
                {
                    orderedProduct.TrackedUnits = orderedProduct.TrackedUnits + currentCode.Quantity;
                }
            }
            else
            {
                trackingError = true;
                trackingErrorMessageBody = string.Format(Resources.CodeGroup_UnexpectedItemBody, currentCode.DisplayItemCode);
            }
        }

        /// <summary>
        /// Barcode variant of the check above: it looks up the entry by ProductBarcode and adds the
        /// item's Quantity directly, without a Realm lookup or NbUnits conversion. When no ordered
        /// entry matches the barcode or an alternate code, it returns with no error and tracks
        /// nothing.
        /// </summary>
        private void ValidateItemCodeForOrderInfoGtin(Dictionary<string, ProductQuantity> cloneOrderedProductUnits, RItem currentCode, string productDesc, ref bool trackingError, ref string trackingErrorMessageBody)
        {
            if (!IsProductTracked(currentCode.ProductCode, currentCode.ProductBarcode) || currentCode.ProductBarcode.Equals("Unknown", StringComparison.OrdinalIgnoreCase))
            {
                trackingError = true;
                trackingErrorMessageBody = string.Format(Resources.CodeGroup_UnexpectedItemBody, currentCode.DisplayItemCode);
                return;
            }

            var orderedProduct = cloneOrderedProductUnits.ContainsKey(currentCode.ProductBarcode)
                ? cloneOrderedProductUnits[currentCode.ProductBarcode]
                : cloneOrderedProductUnits.Values.FirstOrDefault(pq => pq.AlternateProductCodes?.Contains(currentCode.ProductBarcode) ?? false);

            if (orderedProduct != null)
            {
                // With 5 ordered and 4 tracked, a quantity of 2 gives 6 and fails, while a
                // quantity of 1 passes and brings TrackedUnits to 5.
                if (orderedProduct.OrderedUnits < orderedProduct.TrackedUnits + currentCode.Quantity)
                {
                    trackingError = true;
                    trackingErrorMessageBody = string.Format(Resources.CodeGroup_QuantityReachBody, productDesc);
                    return;
                }
                else
                {
                    orderedProduct.TrackedUnits = orderedProduct.TrackedUnits + currentCode.Quantity;
                }
            }
        }

        /// <summary>
        /// Per ordered product, the units ordered, the units tracked so far, and other codes under
        /// which it can be scanned. The validation methods mutate TrackedUnits in place.
        /// </summary>
        private class ProductQuantity
        {
            public decimal OrderedUnits { get; set; }

            public decimal TrackedUnits { get; set; }

            /// <summary>
            /// May be null; the lookups treat a null list as no match.
            /// </summary>
            public List<string> AlternateProductCodes { get; set; }
        }
    }
}
