/*
 * Builds and maintains the scan groups for a document's products, then places scanned or already
 * tracked items into them. InitializeCodeGroupsByGtin matches ordered items with the local product
 * table to create one CodeGroup per barcode, product code and unit type. It then replays the
 * tracked items through InitializeDisplay. Scans go through the public DisplayCode, which may
 * first break up a scanned parent in regroupment mode. The private DisplayCode validates each
 * code, places it in a group and adjusts tracked totals. Groups call back into CodeAdded and
 * CodeRemoved, which keep the group list, the HasInfo notification and the totals in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.UI;
using ObservableComputations;
using Realms;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// View model that manages a list of CodeGroup.  Each group allows to scan codes.
    /// </summary>
    public partial class CodeCounterViewModel : BasePageViewModel, IDisposable
    {
        /// <summary>
        /// Resolved from the DependencyService on first access and cached in the field, so every
        /// later access reuses the same main UI Realm instance.
        /// </summary>
        public Realm Realm => this.realm ?? (this.realm = DependencyService.Resolve<RealmGate>().MainUiRealm);

        private void InitializeCodeGroupsByGtin(List<RItem> orderedItems, List<RItem> trackedItems)
        {
            // Groups are created only when there are ordered items; tracked items are still
            // displayed below even if none were ordered.
            if (!orderedItems.IsNullOrEmpty())
            {
                this.QuantitiesKnown = true;

                var groups = orderedItems
                    .GroupBy(ordered => new { ordered.ProductBarcode, ordered.ProductCode, ordered.ProductUnitType })
                    .Select(grp => new { grp.Key.ProductBarcode, grp.Key.ProductCode, grp.Key.ProductUnitType, Items = grp.ToList() })
                    .ToList();

                // Distinct works on the anonymous type's value equality, so each combination of
                // barcode, variant, code, unit type and unit count appears once.
                var orderedProducts = orderedItems.Select(oi => new { oi.ProductBarcode, oi.ProductBarcodeVariant, oi.ProductCode, oi.ProductUnitType, oi.ProductNbUnits }).Distinct().ToList();
                var opGtins = orderedProducts.Select(op => new { op.ProductBarcode, op.ProductBarcodeVariant }).ToList();

                // Products are sorted newest ValidFromDate first, then by descending product code,
                // before grouping, so FirstOrDefault in each barcode, variant and unit type group
                // supplies the newest record's code and description.
                var productsInfo = ((IQueryable<RProduct>)Realm.All<RProduct>()).ToListHackP1() //DON'T FORGET: THIS IS NOT SUPPORTED IN LINQ FOR REALM
                        .Where(p => opGtins.Any(b => b.ProductBarcode == p.BarcodeNumber && b.ProductBarcodeVariant == p.BarcodeVariant) && !p.IsDeleted)
                        .OrderByDescending(p => p.ValidFromDate)
                        .ThenByDescending(p => p.ProductCode)
                        .GroupBy(key => new { key.BarcodeNumber, key.BarcodeVariant, key.UnitTypeName })
                        .Select(p => new
                        {
                            BarcodeNumber = p.Key.BarcodeNumber,
                            BarcodeVariant = p.Key.BarcodeVariant,
                            UnitTypeName = p.Key.UnitTypeName,
                            ProductCode = p.FirstOrDefault()?.ProductCode ?? "Unknown",
                            Description = p.FirstOrDefault()?.Description ?? Resources.ItemResolver_UnknowProductCode,
                            ValidFromDate = p.Max(s => s.ValidFromDate)
                        }).ToList();


                // This is a left join on barcode and unit type only, not variant, so an ordered
                // product can match several product entries, or none, in which case pr is null.
                // Sorting by descending ValidFromDate puts unmatched rows (null dates) after
                // matched ones, so FirstOrDefault in each later group prefers resolved product
                // data.
                var productUnitTypes = orderedProducts
                .GroupJoin(
                 productsInfo,
                 op => new { op.ProductBarcode, op.ProductUnitType },
                 pr => new { ProductBarcode = pr.BarcodeNumber, ProductUnitType = pr.UnitTypeName },
                 (op, lgjpr) => new { op, lgjpr })
                .SelectMany(
                    a => a.lgjpr.DefaultIfEmpty(),
                    (a, pr) => new { a.op, pr }).OrderByDescending(a => a.pr?.ValidFromDate)
                .Select(a => new ProductUnitType
                {
                    ProductCode = a.pr?.ProductCode ?? a.op.ProductCode ?? "Unknown",
                    BarcodeNumber = a.pr?.BarcodeNumber ?? a.op.ProductBarcode,
                    ProductCodeDisplay = a.pr != null ? ResolverEngine.BuildProductCode(a.pr.ProductCode, a.pr.BarcodeNumber, a.pr.BarcodeVariant) : ResolverEngine.BuildProductCode(a.op.ProductCode, a.op.ProductBarcode, a.op.ProductBarcodeVariant),
                    ProductDescription = a.pr != null ? a.pr.Description : Resources.ItemResolver_UnknowProductCode,
                    UnitTypeName = a.op.ProductUnitType,
                    ProductNbUnits = a.op.ProductNbUnits
                }).GroupBy(pu => new { pu.BarcodeNumber, pu.ProductCode, pu.UnitTypeName })
                .ToList();

                foreach (var productUnitType in productUnitTypes)
                {
                    // The group's quantity is the summed Quantity of ordered items whose barcode,
                    // code and unit type equal the key. If the product table resolved a different
                    // product code than the ordered item carried, nothing matches and the sum is
                    // 0.
                    var items = groups.Where(f => f.ProductBarcode == productUnitType.Key.BarcodeNumber &&
                        f.ProductCode == productUnitType.Key.ProductCode && f.ProductUnitType == productUnitType.Key.UnitTypeName).SelectMany(x => x.Items).ToList();

                    List<string> alternateProductCodes = null;
                    if (this._orderedProductUnits != null)
                    {
                        // Lookup is first by barcode as a dictionary key. Failing that, it takes
                        // the first entry whose alternate codes list contains the barcode, and
                        // otherwise leaves null.
                        alternateProductCodes = this._orderedProductUnits.ContainsKey(productUnitType.Key.BarcodeNumber) ? this._orderedProductUnits[productUnitType.Key.BarcodeNumber].AlternateProductCodes : this._orderedProductUnits.Values.FirstOrDefault(pq => pq.AlternateProductCodes?.Contains(productUnitType.Key.BarcodeNumber) == true)?.AlternateProductCodes;
                    }

                    // The initializer briefly sets OrderedItems to the full ordered list, but the
                    // assignment applied to AddGroup's return value replaces it with this group's
                    // own items.
                    this.AddGroup(
                           new CodeGroup(this, productUnitType.FirstOrDefault().ProductNbUnits, productUnitType.Key.UnitTypeName,
                               ResourceHelper.GetUnitTypeLocalized(productUnitType.Key.UnitTypeName), items.Sum(i => i.Quantity))
                           {
                               ProductDescription = productUnitType.FirstOrDefault().ProductDescription,
                               ProductCodeDisplay = productUnitType.FirstOrDefault().ProductCodeDisplay,
                               ProductCode = productUnitType.Key.ProductCode,
                               AlternateProductCodes = alternateProductCodes,
                               Gtin = Helper.RemoveLeadingZero(productUnitType.Key.BarcodeNumber),
                               OrderedItems = orderedItems ?? new List<RItem>(),
                               DeliveryNoteComment = GetDeliveryNoteComment(productUnitType.Key.ProductCode)
                           }).OrderedItems = items;
                }

                UpdateSimpleTotals(0);
            }

            foreach (var item in trackedItems.EmptyIfNull())
            {
                // An unresolved product (description equal to the unknown-product text, compared
                // case-insensitively) with a non-empty code shows its raw code, because building a
                // code from barcode data would not help identify it.
                if (item.ProductDescription != null &&
                    item.ProductDescription.Equals(Resources.ItemResolver_UnknowProductCode, StringComparison.OrdinalIgnoreCase) &&
                    item.ProductCode != string.Empty)
                {
                    item.ProductCodeDisplay = item.ProductCode;
                }
                else
                {
                    item.ProductCodeDisplay = ResolverEngine.BuildProductCode(item.ProductCode, item.ProductBarcode, item.ProductBarcodeVariant);
                }

                if (string.IsNullOrEmpty(item.ProductUnitTypeLocalized))
                {
                    item.ProductUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized(item.ProductUnitType);
                }

                // InitializeDisplay is not awaited, so work after its first yielding await can
                // finish after RefreshGroupList below has run.
                InitializeDisplay(item);
            }

            RefreshGroupList();
        }

        internal void CodeAdded(CodeGroup group, string productUnitType)
        {
            // The list is refreshed before HasInfo is compared, so the check sees the group that
            // received the code.
            RefreshGroupList();

            // _hadInfo remembers the last value raised, so PropertyChanged fires only when HasInfo
            // actually flips.
            if (this.HasInfo != this._hadInfo)
            {
                RaisePropertyChanged(nameof(HasInfo));
                this._hadInfo = this.HasInfo;
            }

            UpdateTotals(1, productUnitType);
        }

        /// <summary>
        /// Totals are decremented first. A group is dropped only when it has neither codes nor
        /// ordered items, so groups for ordered products stay visible at zero scans. Otherwise only
        /// the scanned-versus-expected total is recomputed.
        /// </summary>
        internal virtual void CodeRemoved(CodeGroup group, string productUnitType)
        {
            UpdateTotals(-1, productUnitType);

            if (!group.Codes.Any() && (group.OrderedItems == null || !group.OrderedItems.Any()))
            {
                if (_groups != null && _groups.Remove(group))
                {
                    RefreshGroupList();
                }
            }
            else
            {
                this.UpdateScannedVsExpectedTotal();
            }

            if (this.HasInfo != this._hadInfo)
            {
                RaisePropertyChanged(nameof(HasInfo));
                this._hadInfo = this.HasInfo;
            }
        }

        /// <summary>
        /// Adds a CodeGroup and registers its unit type if it is not known yet.
        /// </summary>
        /// <param name="group"></param>
        public virtual CodeGroup AddGroup(CodeGroup group)
        {
            // Units are keyed by the localized unit type name, so groups sharing a localized name
            // share one Unit. When _units or _groups is null, that step is skipped silently.
            if (_units != null && !_units.ContainsKey(group.UnitTypeLocalized))
                _units[group.UnitTypeLocalized] = new Unit(this, group.UnitTypeLocalized);

            _groups?.Add(group);
            return group;
        }

        public bool IsFinished
        {
            get
            {
                // Documents that are untracked or locked count as finished, whatever has been
                // scanned.
                if (Document?.TrackingType == DocumentTrackingType2.None ||
                    Document?.TrackingType == DocumentTrackingType2.Locked)
                {
                    return true;
                }

                if (_groups != null)
                {
                    foreach (CodeGroup group in _groups)
                    {
                        // Every group needs a limit equal to the summed code quantities, for
                        // example limit 10 with codes of 4 and 6. A group without a limit makes
                        // the document unfinished, while having no groups counts as finished.
                        if (!group.Limit.HasValue || group.Limit != group.Codes.Select(c => c.Quantity).Sum())
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        public bool WaitingForAnswer { get; private set; }

        public CodeGroupItem LastTappedItem { get; internal set; }

        protected IScannerManager ScannerManager { get; }
        protected IScanner Scanner => this.ScannerManager.CurrentScanner;

        #region Scanning

        #region Scanning production

        #region Display on scan

        /// <summary>
        /// async void means the caller continues as soon as DisplayCode first awaits, and the
        /// resulting status is discarded.
        /// </summary>
        public async void InitializeDisplay(RItem item)
        {
            await DisplayCode(item, true);
        }

        public async Task<DisplayStatus> DisplayCode(RItem codeInfo, int scannedQuantity)
        {
            // The scanned quantity is written onto the item before any checks, so it is set even
            // when the scan is later cancelled.
            codeInfo.Quantity = scannedQuantity;
            if (Mode == ScanModes.Regroupment)
            {
                var descriptor = this.Realm.Find<RItemTypeDescriptor>(codeInfo.ItemTypeId);
                // In regroupment mode an SSCC-type item that is not a last parent is refused
                // outright.
                if (descriptor != null && descriptor.IsSSCC() && !codeInfo.IsLastParent())
                {
                    return DisplayStatus.Cancelled;
                }

                if (codeInfo.IsLastParent())
                {
                    // A parent whose Aggregation event still has SyncState 0 cannot be implicitly
                    // disaggregated; the user is warned and the scan is cancelled.
                    if (codeInfo.AggregatedChildren.Any() && codeInfo.Events.Any(e => e.EventType == "Aggregation" && e.SyncState == 0))
                    {
                        await this.DisplayMessage(Resources.MessageBox_WarningTitle, string.Format(Resources.CodeGroup_ImplicitDisaggImpossibleBody, codeInfo.DisplayItemCode), true);

                        return DisplayStatus.Cancelled;
                    }

                    // The || short-circuits, so the confirmation dialog appears only when the
                    // device setting is neither Accept nor AcceptAndNotify. Declining cancels the
                    // scan.
                    if (AppContext.DeviceSettings.ImplicitDisaggregationMode == ImplicitDisaggregationMode.Accept || AppContext.DeviceSettings.ImplicitDisaggregationMode == ImplicitDisaggregationMode.AcceptAndNotify || await this.DisplayMessage(Resources.MessageBox_WarningTitle, string.Format(Resources.CodeGroup_PalletReworkDisaggregateBody, codeInfo.DisplayItemCode), false))
                    {
                        // The children are copied to a list first, so the loop does not run over
                        // the live collection while each child is displayed and the parent is
                        // disaggregated afterwards.
                        var tree = codeInfo.AggregatedChildren.ToList();
                        foreach (var child in tree)
                        {
                            if (child.ProductCodeDisplay == null)
                            {
                                child.ProductCodeDisplay = ResolverEngine.BuildProductCode(child.ProductCode, child.ProductBarcode, child.ProductBarcodeVariant);
                            }

                            AppContext.WorkingImplicitDisaggregation?.Add(child.ItemCode);
                            // The literal false binds to the private bool overload, so each child
                            // is displayed as a live scan rather than having its quantity set to
                            // 0.
                            await DisplayCode(child, false);
                        }

                        // Disagg parent
                        this.CreateDisaggregation(codeInfo, codeInfo, "PRW");

                        return DisplayStatus.Success;
                    }

                    return DisplayStatus.Cancelled;
                }
            }

            // Outside the parent rework path this again calls the bool overload as a normal
            // (non-initialization) display.
            return await DisplayCode(codeInfo, false);
        }

        private async Task<DisplayStatus> DisplayCode(RItem codeInfo, bool isInitialization)
        {
            // A null result or missing CodeItems is treated as an invalid code. Any status other
            // than Success from validation is passed through unchanged.
            var validity = await this.CodeValidity(codeInfo, isInitialization);

            if (validity == null || validity.CodeItems == null)
            {
                await this.DisplayMessage(Resources.MessageBox_ErrorTitle, Resources.Scan_InvalidCodeBody ?? "", true);
                return DisplayStatus.Error;
            }

            if (validity.DisplayStatus != DisplayStatus.Success) { return validity.DisplayStatus; }

            bool success = true;

            bool first = true;
            // Only the first display item gets first = true when master cases are not stored. In
            // that case each item is added under the shared storage item; otherwise each item is
            // its own storage entry and always marked first.
            foreach (var ditem in validity.CodeItems.DisplayItems)
            {
                if (ditem.RItem != null)
                {
                    var group = GetOrCreateGroup(ditem.RItem, validity.Group);

                    if (!storeMasterCases.Value)
                    {
                        group.AddCode(validity.CodeItems.StorageItem, ditem.RItem, first, isInitialization, AppContext.DeviceSettings.IsChinaFeatureActivated);
                    }
                    else
                    {
                        group.AddCode(ditem.RItem, ditem.RItem, true, isInitialization, AppContext.DeviceSettings.IsChinaFeatureActivated);
                    }

                    first = false;

                    // Tracked unit counts change only for live scans, because replaying tracked
                    // items at initialization would count them twice. GTIN-tracked documents
                    // adjust by barcode, others by product code and unit type.
                    if (!isInitialization && IsProductTracked(ditem.RItem.ProductCode, ditem.RItem.ProductBarcode))
                    {
                        if (this.Document.TrackingType == DocumentTrackingType2.Gtin)
                        {
                            this.AdjustTrackedUnitsGtin(ditem.RItem.ProductBarcode, validity.ScannedQuantity, false);
                        }
                        else
                        {
                            this.AdjustTrackedUnits(ditem.RItem.ProductCode, ditem.RItem.ProductUnitType, validity.ScannedQuantity, false);
                        }
                    }

                    // Despite the name, success ends up false once any display item carried an
                    // RItem, which maps to Success below. If no item was placed, the result is
                    // Cancelled.
                    success = false;
                }
            }

            return success ? DisplayStatus.Cancelled : DisplayStatus.Success;
        }

        #endregion Display on scan

        #endregion Scanning production

        #endregion Scanning
    }
}
