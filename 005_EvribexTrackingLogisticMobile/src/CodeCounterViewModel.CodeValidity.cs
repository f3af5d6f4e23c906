/*
 * Checks scanned codes on the counting screen and undoes scans. CodeValidity looks up the code's
 * product group, asks InitializeCodes which items to display, counts them unless initializing, and
 * reduces their statuses to one result. InitializeCodes may replace the code with its aggregated
 * children or its resolved parent, depending on the document tracking type, scan Mode and
 * pallet-resolving settings. UnDisplayCode takes the same path in unscan mode, removes each
 * displayed item from its group and lowers tracked-unit totals. GetOrCreateGroup and
 * SplitParentGroup build groups for tracked products, moving ordered items from a group with a
 * larger unit size into the new group; they share _groups, _orderedProductUnits and the Realm.
 */
using Acr.UserDialogs;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.UI;
using ObservableComputations;
using Realms;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Enums = Evribex.Tracking.Logistic.Mobile.Enums;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class CodeCounterViewModel : BasePageViewModel, IDisposable
    {
        #region Public method     
        /// <summary>
        /// When isInitialization is true, Count is skipped, so items are grouped and displayed but
        /// their quantity is not counted.
        /// </summary>
        public async Task<CodeCounteritemValidity> CodeValidity(RItem codeInfo, bool isInitialization)
        {
            // A null code shows the invalid-code dialog and returns only an Error status, with no
            // group, items or quantity set.
            if (codeInfo == null)
            {
                await DisplayMessage(Evribex.Tracking.Logistic.Mobile.Properties.Resources.MessageBox_ErrorTitle, Evribex.Tracking.Logistic.Mobile.Properties.Resources.Scan_InvalidCodeBody ?? "", true);
                return new CodeCounteritemValidity { DisplayStatus = DisplayStatus.Error };
            }

            int scannedQuantity = codeInfo.Quantity;
            var codeValidity = new CodeCounteritemValidity
            {
                DisplayStatus = DisplayStatus.Success,
                ScannedQuantity = scannedQuantity
            };
            // The group may be null here. InitializeCodes passes it on only for single-item or
            // disaggregated displays, because resolved children look up their own groups.
            codeValidity.Group = FindExistingCodeGroup(codeInfo, codeInfo.ProductBarcode);
            codeValidity.CodeItems = await InitializeCodes(codeInfo, codeValidity.Group, false, isInitialization);
            if (!isInitialization)
            {
                // The whole scanned quantity of the code is passed to Count together with all
                // display items, which can be the code itself or its children.
                await Count(codeValidity.CodeItems, scannedQuantity);
            }

            // Statuses are ranked Error, then AlreadyScanned, then Cancelled, otherwise Success.
            // For example, items [Success, AlreadyScanned, Error] give Error, and [Cancelled,
            // AlreadyScanned] give AlreadyScanned.
            if (codeValidity.CodeItems.DisplayItems.Any(d => d.Status == DisplayStatus.Error))
            {
                codeValidity.DisplayStatus = DisplayStatus.Error;
            }
            else if (codeValidity.CodeItems.DisplayItems.Any(d => d.Status == DisplayStatus.AlreadyScanned))
            {
                codeValidity.DisplayStatus = DisplayStatus.AlreadyScanned;
            }
            else if (codeValidity.CodeItems.DisplayItems.Any(d => d.Status == DisplayStatus.Cancelled))
            {
                codeValidity.DisplayStatus = DisplayStatus.Cancelled;
            }

            return codeValidity;
        }

        /// <summary>
        /// Returns Error if any display item lacks an RItem or group, or if any removal fails.
        /// Returns AlreadyScanned if nothing was removed, which includes an empty display list.
        /// Otherwise it returns Success.
        /// </summary>
        public async Task<DisplayStatus> UnDisplayCode(RItem codeInfo, bool forceDelete = false)
        {
            if (codeInfo == null)
            {
                return DisplayStatus.Error;
            }

            var group = FindExistingCodeGroup(codeInfo, codeInfo.ProductBarcode);
            // Unscan mode lets InitializeCodes swap a GTIN with an unsent top-level parent for
            // that parent's children, so the whole parent is removed.
            var codes = await InitializeCodes(codeInfo, group, true, false);
            // alreadyScanned stays true until one removal succeeds, and hasError is never cleared,
            // so a single failure makes the whole call return Error.
            bool alreadyScanned = true, hasError = false;

            var nbDisplayItems = codes.DisplayItems.Count;
            for (int i = 0; i < nbDisplayItems; i++)
            {
                var item = codes.DisplayItems[i];
                if (item.RItem != null && item.Group != null)
                {
                    // The product fields are read before RemoveCode so the merge and tracked-unit
                    // adjustments below use values taken from the item ahead of its removal.
                    var productCode = item.RItem.ProductCode;
                    var productBarcode = item.RItem.ProductBarcode;
                    var productCodeDisplay = item.RItem.ProductCodeDisplay;
                    var productNbUnits = item.RItem.ProductNbUnits;
                    var productUnitType = item.RItem.ProductUnitType;
                    var quantity = item.RItem.Quantity;
                    bool isRemoved;
                    // Without stored master cases, the storage item is passed for every display
                    // item and the third argument is true only on the last iteration. With stored
                    // master cases, each item is passed as its own storage item with true.
                    if (!storeMasterCases.Value)
                    {
                        isRemoved = await item.Group.RemoveCode(codes.StorageItem, item.RItem, i == nbDisplayItems - 1, forceDelete);
                    }
                    else
                    {
                        isRemoved = await item.Group.RemoveCode(item.RItem, item.RItem, true, forceDelete);
                    }

                    if (isRemoved)
                    {
                        // Only tracked products change the totals. ShippingNotice documents are
                        // keyed by barcode, all other documents by product code and unit type.
                        if (IsProductTracked(productCode, productBarcode))
                        {
                            MergeChildGroup(productCode, productCodeDisplay, productNbUnits, item.Group);
                            if (Document.TrackingType == DocumentTrackingType2.ShippingNotice)
                            {
                                AdjustTrackedUnitsGtin(productBarcode, quantity, true);
                            }
                            else
                            {
                                AdjustTrackedUnits(productCode, productUnitType, quantity, true);
                            }
                        }

                        alreadyScanned = false;
                    }
                    else
                    {
                        // Failures do not stop the loop, so the remaining display items are still
                        // removed.
                        hasError = true;
                    }
                }
                else
                {
                    hasError = true;
                }
            }

            if (hasError)
            {
                return DisplayStatus.Error;
            }

            if (alreadyScanned)
            {
                return DisplayStatus.AlreadyScanned;
            }

            return DisplayStatus.Success;
        }
        #endregion

        #region Private method
        /// <summary>
        /// True only in Custom resolving mode, under one of two conditions. Either events are
        /// AllEvents and the mode is not Reception, CloseLoad, CloseUnLoad or LightShipping, or
        /// events are AggregationOnly and the mode is Shipping. For example, Custom with
        /// AggregationOnly in Reception gives false.
        /// </summary>
        private bool StoreMasterCases()
        {
            return AppContext.DeviceSettings.CodeSettings.PalletResolvingMode == ResolverSettings.PalletResolvingModes.Custom && (
                    (AppContext.DeviceSettings.CodeSettings.PalletResolvingForEvent == ResolverSettings.PalletResolvingForEvents.AllEvents &&
                        Mode != Enums.ScanModes.Reception &&
                        Mode != Enums.ScanModes.CloseLoad &&
                        Mode != Enums.ScanModes.CloseUnLoad &&
                        Mode != Enums.ScanModes.LightShipping) ||
                    (AppContext.DeviceSettings.CodeSettings.PalletResolvingForEvent == ResolverSettings.PalletResolvingForEvents.AggregationOnly &&
                        Mode == Enums.ScanModes.Shipping));
        }

        /// <summary>
        /// The change is product.NbUnits × quantity × sign. For example, NbUnits 12, quantity 2 and
        /// an unscan give −24. If no undeleted product matches, only the quantity goes to the
        /// "Unknown" entry. A matched product whose code has no ordered entry changes nothing.
        /// </summary>
        private void AdjustTrackedUnits(string productCode, string productUnitType, int quantity, bool isUnscan)
        {
            var sign = isUnscan ? -1 : 1;
            var product = Realm.All<RProduct>().FirstOrDefault(p => p.ProductCode == productCode && p.UnitTypeName == productUnitType && !p.IsDeleted);
            if (product != null)
            {
                if (TryGetOrderedProductUnitsByProductCode(productCode, out var orderedProductUnits))
                {
                    orderedProductUnits.TrackedUnits += product.NbUnits * quantity * sign;
                }
            }
            else if (_orderedProductUnits != null)
            {
                _orderedProductUnits["Unknown"].TrackedUnits += quantity * sign;
            }
        }

        /// <summary>
        /// Unlike AdjustTrackedUnits, the quantity is not multiplied by a pack size, and the GTIN
        /// itself is the lookup key.
        /// </summary>
        private void AdjustTrackedUnitsGtin(string gtin, int quantity, bool isUnscan)
        {
            var sign = isUnscan ? -1 : 1;

            if (TryGetOrderedProductUnitsByProductCode(gtin, out var orderedProductUnits))
            {
                orderedProductUnits.TrackedUnits += quantity * sign;
            }
            else if (_orderedProductUnits != null)
            {
                _orderedProductUnits["Unknown"].TrackedUnits += quantity * sign;
            }
        }
        /// <summary>
        /// An empty barcode falls back to the unknown product code. For item type 14 with that
        /// unknown code, the description is appended, so the lookup key and the group's Gtin differ
        /// for each description.
        /// </summary>
        private CodeGroup GetOrCreateGroup(RItem codeInfo, CodeGroup group)
        {
            string codeInfoBarcode = String.IsNullOrEmpty(codeInfo.ProductBarcode) ? Realm.GetUnknownProductCode() : codeInfo.ProductBarcode;
            if (codeInfo.ItemTypeId == 14 && codeInfoBarcode == Realm.GetUnknownProductCode())
                codeInfoBarcode = codeInfoBarcode + codeInfo.ProductDescription;
            // A group supplied by the caller is used as is. Otherwise the group is looked up using
            // the adjusted barcode.
            var codeGroup = group ?? FindExistingCodeGroup(codeInfo, codeInfoBarcode);
            if (codeGroup == null)
            {
                List<RItem> orderedItems = null;
                // For a tracked product, SplitParentGroup may take one ordered item from a
                // larger-unit group. That many pieces become placeholder ordered items copied from
                // this code's product data, and the sum of their quantities becomes the
                // constructor's last argument, or null when nothing was split.
                if (IsProductTracked(codeInfo.ProductCode, codeInfo.ProductBarcode))
                {
                    int? pieces = SplitParentGroup(codeInfo);
                    if (pieces != null)
                    {
                        orderedItems = Enumerable
                            .Range(0, pieces.Value).Select(i =>
                            new RItem
                            {
                                ProductBarcode = codeInfo.ProductBarcode,
                                ProductUnitType = codeInfo.ProductUnitType ?? "Undefined",
                                ProductUnitTypeLocalized = codeInfo.ProductUnitTypeLocalized ?? ResourceHelper.GetUnitTypeLocalized("Undefined"),
                                ProductDescription = codeInfo.ProductDescription,
                                ProductNbUnits = codeInfo.ProductNbUnits,
                                ProductBarcodeVariant = codeInfo.ProductBarcodeVariant,
                                ProductCode = codeInfo.ProductCode,
                                ProductCodeDisplay = ResolverEngine.BuildProductCode(codeInfo.ProductCode, codeInfo.ProductBarcode, codeInfo.ProductBarcodeVariant)
                            }).ToList();
                    }
                }

                codeGroup = new CodeGroup(this, codeInfo.ProductNbUnits, codeInfo.ProductUnitType, codeInfo.ProductUnitTypeLocalized, orderedItems?.Sum(i => i.Quantity))
                {
                    ProductDescription = codeInfo.ProductDescription,
                    ProductCodeDisplay = codeInfo.ProductCodeDisplay,
                    ProductCode = codeInfo.ProductCode,
                    Gtin = codeInfoBarcode,
                    OrderedItems = orderedItems ?? new List<RItem>(),
                    AlternateProductCodes = new List<string>(),
                    DeliveryNoteComment = GetDeliveryNoteComment(codeInfo.ProductCode)
                };

                AddGroup(codeGroup);
            }
            else if (IsProductTracked(codeInfo.ProductCode, codeInfo.ProductBarcode) && codeGroup.OrderedItems != null && codeGroup.OrderedItems.Count == codeGroup.Codes.Count())
            {
                codeGroup.IncrementOrderedItems(SplitParentGroup(codeInfo));
            }

            return codeGroup;
        }

        private async Task<CodeCounterItem> InitializeCodes(RItem codeInfo, CodeGroup group, bool unscanMode, bool isInitialization)
        {
            // The result starts with the scanned code as the storage item and an empty display
            // list. The steps below either fill that list and return, or fall through to a
            // single-item display.
            var result = new CodeCounterItem(codeInfo, new List<ItemDisplay>());

            //Check if code was disaggregated in another working event
            var eventUid = CurrentEvent?.EventUid;
            // The search covers all working documents. A match rewrites the storage item as an
            // unknown, undefined, one-unit product and shows only that item, skipping all
            // resolving below.
            if ((from d in AppContext.WorkingDocuments
                 from e in d.LocalEvents
                 where e.EventType == "Disaggregation" && e.EventUid != eventUid
                 from i in e.Items
                 where i.ItemCode == codeInfo.ItemCode
                 select i).Any())
            {
                result.StorageItem.ProductCode = "Unknown";
                result.StorageItem.ProductCodeDisplay = ResolverEngine.BuildProductCode(string.Empty, string.Empty, string.Empty);
                result.StorageItem.ProductUnitType = "Undefined";
                result.StorageItem.ProductUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized("Undefined");
                result.StorageItem.ProductBarcode = string.Empty;
                result.StorageItem.ProductNbUnits = 1;
                result.StorageItem.ProductDescription = Evribex.Tracking.Logistic.Mobile.Properties.Resources.ItemResolver_UnknowProductCode;
                result.DisplayItems = new List<ItemDisplay> { new ItemDisplay { RItem = result.StorageItem, Status = DisplayStatus.Success, Group = group } };

                return result;
            }

            // This is true for Load, ShippingNotice and UnLoading documents whatever the settings.
            // Otherwise it is true in Automatic or Custom resolving mode under the same event and
            // mode rules as StoreMasterCases.
            if ((Document.TrackingType == DocumentTrackingType2.Load // Event whitout config about ResolveConfig
                || Document.TrackingType == DocumentTrackingType2.ShippingNotice
                || Document.TrackingType == DocumentTrackingType2.UnLoading)
            || (AppContext.DeviceSettings.CodeSettings.PalletResolvingMode == ResolverSettings.PalletResolvingModes.Automatic
                && Mode != Enums.ScanModes.Reception
                && Mode != Enums.ScanModes.CloseLoad
                && Mode != Enums.ScanModes.CloseUnLoad
                && Mode != Enums.ScanModes.LightShipping
                && (AppContext.DeviceSettings.CodeSettings.PalletResolvingForEvent == ResolverSettings.PalletResolvingForEvents.AllEvents ||
                    (AppContext.DeviceSettings.CodeSettings.PalletResolvingForEvent == ResolverSettings.PalletResolvingForEvents.AggregationOnly && Mode == Enums.ScanModes.Shipping)))
            || (AppContext.DeviceSettings.CodeSettings.PalletResolvingMode == ResolverSettings.PalletResolvingModes.Custom
                && Mode != Enums.ScanModes.Reception
                && Mode != Enums.ScanModes.CloseLoad
                && Mode != Enums.ScanModes.CloseUnLoad
                && Mode != Enums.ScanModes.LightShipping
                && (AppContext.DeviceSettings.CodeSettings.PalletResolvingForEvent == ResolverSettings.PalletResolvingForEvents.AllEvents ||
                    (AppContext.DeviceSettings.CodeSettings.PalletResolvingForEvent == ResolverSettings.PalletResolvingForEvents.AggregationOnly && Mode == Enums.ScanModes.Shipping))))
            {
                //Document creation for load
                //Document creation for shippmentNotice
                //Document creation for unload
                //Document creation for event without config about resolver ? (only event from current document)
                // Resolve pallet for storage in case of a palletTracked document, Whatever the event
                if (!codeInfo.IsGtinCode())
                {
                    // A non-GTIN code that is not a last parent, and a GTIN outside unscan mode,
                    // fall through to the single-item display.
                    if (codeInfo.IsLastParent())
                    {
                        //Send Pallet because we are at Case level (ISSCC) for a palletized document
                        var children = codeInfo.AggregatedChildren.ToList();
                        await AddChildren(result, children);

                        return result;
                    }
                }
                else if (unscanMode)
                {
                    //==== We already passed here so no re-check parent.
                    //==== It will create wrong display even if no modification for remote (parent code to unscan) 
                    if (AppContext.WorkingImplicitDisaggregation != null && !AppContext.WorkingImplicitDisaggregation.Contains(codeInfo.ItemCode))
                    {
                        //===Since Unscan will be applied on parent code in the case of a GTIN with parent, we decided to send parent code for resolve
                        //     CASE also managed for event that scan GTIN only, CASE unscan => GTIN unscan => send parent code for resolve
                        var startCode = codeInfo.AggregationParent.SingleOrDefault();
                        // Only a top-level parent, one without a parent of its own, is resolved.
                        // SingleOrDefault throws if the GTIN has more than one parent.
                        if (startCode != null && !startCode.AggregationParent.Any())
                        {
                            var res = (await ResolverEngine.ResolveCode(startCode.DisplayItemCode, Mode, AppContext.DeviceSettings.CodeSettings))?.Items;
                            // A parent the resolver returns no items for falls through to a
                            // single-item display.
                            var parentItem = res?.FirstOrDefault();
                            if (parentItem != null)
                            {
                                // The resolved parent replaces the storage item, so the unscan
                                // removal in UnDisplayCode targets the parent, while its children
                                // are displayed.
                                result.StorageItem = parentItem;

                                var children = startCode.AggregatedChildren.ToList();
                                await AddChildren(result, children);

                                return result;
                            }
                        }
                    }
                }
            }
            // For event other than reception with Config Resolver, resolve Pallet if config for Event
            // or keep original code for storage 
            else if (isInitialization)
            {
                // This branch runs only when the settings condition above is false. Outside an
                // Aggregation event, or with no current event, it falls through to the single-item
                // display.
                if (CurrentEvent?.EventType.Equals("Aggregation", StringComparison.OrdinalIgnoreCase) ?? false)
                {
                    var children = codeInfo.AggregatedChildren.ToList();
                    await AddChildren(result, children);

                    return result;
                }
            }

            // The group can still be null here if the caller's lookup found none.
            var displayItems = new List<ItemDisplay> { new ItemDisplay { RItem = codeInfo, Status = DisplayStatus.Success, Group = group } };

            result.DisplayItems = displayItems;

            return result;
        }

        /// <summary>
        /// Children are resolved one after another, so display order follows the aggregation order.
        /// A child the resolver cannot resolve (null or no items) is shown as stored. Each child
        /// gets its own group lookup, which may be null.
        /// </summary>
        private async Task AddChildren(CodeCounterItem result, List<RItem> children)
        {
            foreach (var child in children)
            {
                var res = (await ResolverEngine.ResolveCode(child.DisplayItemCode, Mode, AppContext.DeviceSettings.CodeSettings))?.Items;
                var displayChild = res?.FirstOrDefault();

                if (displayChild == null)
                {
                    displayChild = child;
                }

                var childGroup = FindExistingCodeGroup(displayChild, displayChild.ProductBarcode);
                result.DisplayItems.Add(new ItemDisplay { RItem = displayChild, Status = DisplayStatus.Success, Group = childGroup });
            }
        }

        /// <summary>
        /// Returns null for ShippingNotice documents. Otherwise it picks the matching group with
        /// the smallest unit size larger than this code's, and counts how many of this code's units
        /// fit in one parent unit.
        /// </summary>
        private int? SplitParentGroup(RItem codeInfo)
        {
            if (Document.TrackingType == DocumentTrackingType2.ShippingNotice)
            {
                return null;
            }

            // Ordering before FirstOrDefault means the smallest qualifying parent unit is chosen,
            // matched by product code or an alternate product code.
            var parentGroup = _groups
                .OrderBy(g => g.UnitTypeNbUnits)
                .FirstOrDefault(g => (g.ProductCode == codeInfo.ProductCode || (g.AlternateProductCodes != null && g.AlternateProductCodes.Contains(codeInfo.ProductCode))) && g.UnitTypeNbUnits > codeInfo.ProductNbUnits);
            // A null OrderedItems makes the comparison false. A split is allowed only while the
            // parent still has ordered items not matched by codes.
            if (parentGroup != null && parentGroup.OrderedItems?.Count > parentGroup.Codes.Count())
            {
                var orderedCodeInfoProduct = Realm.All<RProduct>().FirstOrDefault(p => p.ProductCode == codeInfo.ProductCode && p.UnitTypeName == codeInfo.ProductUnitType && !p.IsDeleted);
                var orderedParentProduct = Realm.All<RProduct>().FirstOrDefault(p => p.ProductCode == parentGroup.ProductCode && p.UnitTypeName == parentGroup.UnitType && !p.IsDeleted);
                if (orderedCodeInfoProduct != null && orderedParentProduct != null)
                {
                    // Integer division drops any remainder. For example, a parent of 24 units and
                    // a child of 6 gives 4, a child of 5 also gives 4, and a child of 30 gives 0,
                    // which returns null.
                    var pieces = orderedParentProduct.NbUnits / orderedCodeInfoProduct.NbUnits;
                    if (pieces > 0)
                    {
                        // One ordered parent item is used up by the split. When
                        // DecrementOrderedItems returns true, the parent group is dropped from
                        // _groups.
                        if (parentGroup.DecrementOrderedItems(1))
                        {
                            _groups?.Remove(parentGroup);
                        }

                        return pieces;
                    }
                }
            }

            return null;
        }
        #endregion
    }
}
