/*
 * Keeps the code counter's scan groups in step with what is scanned and ordered. It finds the
 * CodeGroup a scanned item belongs to, folds child groups into a group of the next larger
 * packaging, and decides whether a code may be scanned. When a scanned child still sits inside an
 * aggregate, it records disaggregation events in Realm for each ancestor. The groups live in the
 * shared _groups collection, and every change reaches the screen through RefreshGroupList, which
 * rebuilds the list and recomputes the scanned versus expected totals. The properties at the end
 * turn the counters into visibility flags and "scanned / ordered" labels, and UpdateSimpleTotals
 * briefly enlarges and colours the counter.
 */
using Evribex.Tracking.Logistic.Mobile.Storage;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Services;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Realms;
using System.Drawing;
using Microsoft.Extensions.Logging;
using Evribex.Tracking.Logistic.Mobile.Helpers;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class CodeCounterViewModel : BasePageViewModel, IDisposable
    {
        #region Methods

        /// <summary>
        /// Moves ordered quantity from child group cg into a group for the next larger packaging of
        /// the same product, creating that group when none exists. Example: with 1-unit packs in cg
        /// and a 10-unit parent, 10 unscanned ordered items are taken from cg and 1 parent item is
        /// added.
        /// </summary>
        private void MergeChildGroup(string productCode, string productCodeDisplay, int productNbUnits, CodeGroup cg)
        {
            // Loose documents are not merged; a group without ordered items has nothing to move.
            if (cg?.OrderedItems == null || Document.TrackingType == DocumentTrackingType2.Loose)
            {
                return;
            }
            // parent unit type group search
            CodeGroup parentGroup = _groups.OrderBy(g => g.UnitTypeNbUnits).FirstOrDefault(g =>
                (g.ProductCode == productCode || (g.AlternateProductCodes != null &&
                 g.AlternateProductCodes.Contains(productCode)))
                && g.UnitTypeNbUnits > productNbUnits);

            RProduct parentProduct;
            if (parentGroup == null)
            {
                // no parent group found: group or unit type not in t(pack)
                // search the smallest product... different from this product
                parentProduct = Realm.All<RProduct>().OrderBy(g => g.NbUnits).FirstOrDefault(
                    p => p.ProductCode == productCode &&
                         p.NbUnits > cg.UnitTypeNbUnits
                         && !p.IsDeleted);
            }
            else
            {
                // search the corresponding unit type
                parentProduct = Realm.All<RProduct>().OrderBy(g => g.NbUnits).FirstOrDefault(
                    p => p.ProductCode == productCode &&
                         p.UnitTypeName == parentGroup.UnitType
                         && !p.IsDeleted);
            }

            // A product with no larger packaging leaves cg untouched.
            if (parentProduct == null)
            {
                // no parent found:
                return;
            }

            // The catalogue entry for the child's own unit size; its NbUnits is the divisor in the
            // conversions below.
            var product = Realm.All<RProduct>().FirstOrDefault(p =>
                p.ProductCode == productCode && p.NbUnits == productNbUnits && !p.IsDeleted);
            if (product == null)
            {
                return;
            }

            // This is integer division, so a 12-unit parent over 5-unit children gives 2.
            var parentUnitConsumed = parentProduct.NbUnits / product.NbUnits;
            // With nothing scanned yet, the whole ordered quantity of cg is moved. Example: 25
            // ordered single units then become 25 * 1 / 10 = 2 parent items, and the remainder of
            // the division is lost.
            if (!cg.Codes.Any())
            {
                parentUnitConsumed = cg.OrderedItems.Count();
            }

            // Only ordered items that are not yet backed by a scanned code can be folded into the
            // parent. Otherwise the child group stays as it is.
            if (parentUnitConsumed > cg.OrderedItems.Count - cg.Codes.Count())
            {
                return;
            }

            if (parentGroup == null)
            {
                var parentUnitType = parentProduct.UnitTypeName;
                var parentUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized(parentProduct.UnitTypeName);

                // create the parent
                var nb = parentUnitConsumed * product.NbUnits / parentProduct.NbUnits;
                // Builds one parent-sized ordered item per converted unit; nb of 0 yields an empty
                // list.
                var orderedItems = Enumerable.Range(0, nb)
                    .Select(_ => new RItem
                {
                    ProductBarcode = parentProduct.BarcodeNumber,
                    ProductCode = parentProduct.ProductCode,
                    ProductCodeDisplay = ResolverEngine.BuildProductCode(parentProduct),
                    ProductUnitType = parentUnitType,
                    ProductUnitTypeLocalized = parentUnitTypeLocalized,
                    ProductNbUnits = parentProduct.NbUnits,
                    ProductDescription = parentProduct.Description,
                    ProductBarcodeVariant = parentProduct.BarcodeVariant
                }).ToList();

                // The expected quantity passed to the group is the sum of the new items'
                // quantities.
                parentGroup = new CodeGroup(
                        this,
                        parentProduct.NbUnits,
                        parentUnitType,
                        parentUnitTypeLocalized,
                        orderedItems?.Sum(i => i.Quantity)
                    )
                {
                    ProductDescription = parentProduct.ProductDescription,
                    ProductCode = parentProduct.ProductCode,
                    ProductCodeDisplay = productCodeDisplay,
                    Gtin = parentProduct.BarcodeNumber,
                };

                parentGroup.OrderedItems = orderedItems ?? new List<RItem>();
                parentGroup.DeliveryNoteComment = GetDeliveryNoteComment(parentProduct.ProductCode);

                // The new group must be in _groups before the refresh so that the rebuilt list
                // shows it.
                AddGroup(parentGroup);

                RefreshGroupList();
            }
            else
            {
                // Same conversion as nb above, applied to a parent group that already exists.
                var orderedItemsToAdd = parentUnitConsumed * product.NbUnits / parentProduct.NbUnits;
                parentGroup.IncrementOrderedItems(orderedItemsToAdd);
            }

            // cg is dropped from the list only when DecrementOrderedItems returns true and the
            // group was actually present in _groups.
            if (cg.DecrementOrderedItems(parentUnitConsumed) && _groups != null && _groups.Remove(cg))
            {
                RefreshGroupList();
            }
        }

        /// <summary>
        /// Returns the group that should receive a scanned item, or null. It tries an exact match
        /// first, then alternate product codes, then the generic unknown group as a last resort.
        /// </summary>
        public CodeGroup FindExistingCodeGroup(RItem item, string gtin)
        {
            var unknownProductCode = ProductExtensions.GetUnknownProductCode(Realm);
            // An empty or null gtin falls back to the unknown product code read from Realm.
            var gtinDisplay = string.IsNullOrEmpty(gtin) ? unknownProductCode : gtin;
            var unitTypeLocalized = item.ProductUnitTypeLocalized;

            // For an unidentified box, the description is appended to the unknown code, so
            // unidentified boxes with different descriptions end up in separate groups.
            if (item.ItemTypeId == (int)ItemTypeEnum.Box && gtinDisplay == unknownProductCode)
            {
                gtinDisplay = gtinDisplay + item.ProductDescription;
            }

            CodeGroup cg = null;
            if (Document.TrackingType == DocumentTrackingType2.Loose)
            {
                // Loose documents group by barcode and unit type only; the gtin is compared
                // case-sensitively and the unit type ignoring case.
                cg = _groups.FirstOrDefault(x => System.String.Equals(x.Gtin, gtinDisplay, StringComparison.Ordinal)
                        && System.String.Equals(x.UnitTypeLocalized, unitTypeLocalized, StringComparison.OrdinalIgnoreCase)
                );
            }
            else if (string.Equals("Unknown", item.ProductCode, StringComparison.OrdinalIgnoreCase))
            {
                // Items with the literal product code "Unknown" must also match the gtin exactly,
                // so that different unidentified barcodes stay apart.
                cg = _groups.FirstOrDefault(x => System.String.Equals(x.ProductCode, item.ProductCode, StringComparison.OrdinalIgnoreCase)
                           && System.String.Equals(x.Gtin, gtinDisplay, StringComparison.Ordinal)
                           && System.String.Equals(x.UnitTypeLocalized, unitTypeLocalized, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                cg = _groups.FirstOrDefault(x =>
                {
                    // The product code must match and the group's Gtin must be non-null before
                    // Equals is called on it.
                    if (System.String.Equals(x.ProductCode, item.ProductCode, StringComparison.OrdinalIgnoreCase) && x.Gtin != null)
                    {
                        // A group whose Gtin is one of the two placeholder values also accepts
                        // this product, whatever its real barcode is.
                        if (System.String.Equals(x.Gtin, gtinDisplay, StringComparison.Ordinal) || x.Gtin.Equals("Unknown") || x.Gtin.Equals("SKUONLY"))
                        {
                            return System.String.Equals(x.UnitTypeLocalized, unitTypeLocalized, StringComparison.OrdinalIgnoreCase);
                        }
                    }
                    return false;
                });
            }

            if (cg == null)
            {
                // The alternate-code lookup uses the barcode for loose documents and the product
                // code otherwise.
                var productKey = item.ProductCode;
                if (Document.TrackingType == DocumentTrackingType2.Loose)
                {
                    productKey = item.ProductBarcode;
                }
                var eligibleGroups = _groups.Where(x => x.AlternateProductCodes != null && x.AlternateProductCodes.Contains(productKey));
                if (eligibleGroups != null)
                {
                    var undefinedLocalized = ResourceHelper.GetUnitTypeLocalized("Undefined");
                    // A single candidate is taken even if its unit type differs. With several, an
                    // item with a defined unit type is matched on unit type, and an item with an
                    // undefined one is matched on gtin.
                    if (eligibleGroups.Count() == 1)
                    {
                        cg = eligibleGroups.First();
                    }
                    else if (unitTypeLocalized != undefinedLocalized)
                    {
                        cg = eligibleGroups.FirstOrDefault(x => System.String.Equals(x.UnitTypeLocalized, unitTypeLocalized, StringComparison.OrdinalIgnoreCase));
                    }
                    else
                    {
                        cg = eligibleGroups.FirstOrDefault(x => System.String.Equals(x.Gtin, gtinDisplay, StringComparison.Ordinal));
                    }
                }
            }

            // Last resort: an item whose unit type localizes the same as an empty unit type goes
            // to the group with Gtin "Unknown", if any.
            if (cg == null && unitTypeLocalized.Equals(ResourceHelper.GetUnitTypeLocalized(string.Empty), StringComparison.OrdinalIgnoreCase))
            {
                cg = _groups.FirstOrDefault(x => System.String.Equals(x.Gtin, "Unknown", StringComparison.OrdinalIgnoreCase));
            }
            return cg;
        }

        /// <summary>
        /// Gate run before a scan is accepted. It checks basic stock, then applies the rules for
        /// the current Mode, and can trigger implicit disaggregation; false means reject the scan.
        /// </summary>
        private async Task<bool> CanScanCode(RItem currentCode, string eventType)
        {
            if (!await IsOkForBasicStock(currentCode, eventType))
            {
                return false;
            }

            //In disaggregation mode and some groups already scanned
            if (Mode == ScanModes.Disaggregation)
            {
                // Only one disaggregation at a time: once any group holds a scanned code, further
                // scans are refused.
                if (_groups != null && _groups.Count > 0)
                {
                    if (_groups.SelectMany(g => g.Codes).Any())
                    {
                        await DisplayMessage(Resources.MessageBox_ErrorTitle, Resources.CodeGroup_DisaggregationOnceAtTimeBody, true);
                        return false;
                    }
                }

                //block parent if they are others in the group with disaggregation
                if (currentCode.AggregationParent.Any())
                {
                    // A code inside an aggregate is accepted only if implicit disaggregation
                    // succeeds or is ignored.
                    return await PerformImplicitDisaggregation(currentCode);
                }

                //do not allow scanning parent code
                if (currentCode.AggregatedChildren.Any())
                {
                    // A parent whose aggregation event is still NEW, meaning not yet synced,
                    // cannot be disaggregated.
                    if (currentCode.Events.Any(e => (e.EventType == "Aggregation" && e.SyncState == (byte)SyncState.NEW)))
                    {
                        await DisplayMessage(Resources.MessageBox_WarningTitle, string.Format(Resources.CodeGroup_ImplicitDisaggImpossibleBody, currentCode.DisplayItemCode), true);
                        return false;
                    }
                }
            }
            else if (Mode == ScanModes.PartialDisaggregation)
            {
                // In partial mode, only codes in the working children list are allowed; a null
                // list lets every code through.
                if (AppContext.WorkingAggregationChildren != null && !AppContext.WorkingAggregationChildren.Contains(currentCode.ItemCode))
                {
                    await DisplayMessage(Resources.MessageBox_ErrorTitle,
                        string.Format(Resources.CodeGroup_PartialDisaggregationWrongChild, currentCode.DisplayItemCode), true);
                    return false;
                }
            }
            else
            {
                if (Mode == ScanModes.ActivatedProducts && AppContext.DeviceSettings.PreventMultipleCodeActivation)
                {
                    // Activation is refused if the code already has a Commissioning event within
                    // the last 24 hours.
                    var dateWindow = DateTimeOffset.UtcNow.AddHours(-24);
                    var codeCommissioning = currentCode.Events.FirstOrDefault(e => (e.EventType == "Commissioning" && e.EventDateTimeUtc > dateWindow));
                    if (codeCommissioning != default(REvent))
                    {
                        await DisplayMessage(Resources.MessageBox_ErrorTitle, string.Format(Resources.CodeGroup_AlreadyScannedActivatedBody, currentCode.DisplayItemCode), true);
                        return false;
                    }
                }

                if (currentCode.AggregationParent.Any())
                {
                    // A code already in the working implicit disaggregation list is accepted
                    // without asking again.
                    if (AppContext.WorkingImplicitDisaggregation != null && AppContext.WorkingImplicitDisaggregation.Contains(currentCode.ItemCode))
                    {
                        return true;
                    }
                    return await PerformImplicitDisaggregation(currentCode);
                }
            }
            return true;
        }

        /// <summary>
        /// Removes currentCode from its aggregate chain after checks and, unless the mode is Warn,
        /// user confirmation. Returns true when scanning may continue and false when it is blocked
        /// or the user declines.
        /// </summary>
        private async Task<bool> PerformImplicitDisaggregation(RItem currentCode)
        {
            // Ignore mode, or no event in progress, lets the scan through without creating events.
            if (AppContext.DeviceSettings.ImplicitDisaggregationMode == ImplicitDisaggregationMode.Ignore || CurrentEvent == null)
            {
                return true;
            }

            var parentItem = Realm.FindParentItem(currentCode.ItemCode);

            if (parentItem != null)
            {
                // The direct parent's aggregation must already be synced; otherwise the user is
                // warned and the scan is blocked.
                if (parentItem.Events.Any(e => (e.EventType == "Aggregation" && e.SyncState == (byte)SyncState.NEW)))
                {
                    await DisplayMessage(Resources.MessageBox_WarningTitle, string.Format(Resources.CodeGroup_ImplicitDisaggImpossibleBody, parentItem?.DisplayItemCode), true);
                    return false;
                }
            }

            // Thanks to the short-circuit, Warn mode proceeds without a dialog; any other mode
            // asks a yes/no question and proceeds only on yes.
            if (AppContext.DeviceSettings.ImplicitDisaggregationMode == ImplicitDisaggregationMode.Warn || await DisplayMessage(Resources.MessageBox_WarningTitle, string.Format(Resources.CodeGroup_ImplicitDisaggBody, currentCode.DisplayItemCode, parentItem?.DisplayItemCode), false))
            {
                var parentItems = new Queue<RItem>();

                // Collects ancestors from the direct parent up to the top of the chain, nearest
                // first.
                while (parentItem != null)
                {
                    parentItems.Enqueue(parentItem);
                    parentItem = parentItem.AggregationParent.FindLastParentItem();
                }
                var nbParentAggregation = parentItems.Count;
                // Levels count down as the queue empties. With 3 ancestors, the direct parent gets
                // level 3 and the top one gets level 1; a single ancestor gets no level suffix.
                var aggLevel = nbParentAggregation;
                while (parentItems.Any())
                {
                    parentItem = parentItems.Dequeue();

                    if (nbParentAggregation > 1)
                    {
                        CreateDisaggregation(parentItem, currentCode, "IDA", aggLevel);
                    }
                    else
                    {
                        CreateDisaggregation(parentItem, currentCode, "IDA");
                    }
                    aggLevel--;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a finalized Disaggregation event on parentItem, with its own document, stores it
        /// in Realm, and lets ProcessDisaggregation detach currentCode. Nothing happens without a
        /// current event.
        /// </summary>
        private void CreateDisaggregation(RItem parentItem, RItem currentCode, string documentPrefix, int agglevel = 0)
        {
            if (CurrentEvent == null)
            {
                return;
            }

            var docNumber = documentPrefix + "_" + CurrentEvent.Document.DocumentNumber;
            // The underscore position is taken before the level suffix is appended and is then
            // handed to TruncateDocumentNumber.
            var lastIndexOfUnderscore = docNumber.LastIndexOf("_");

            if (agglevel > 0)
            {
                // Example: prefix IDA, document D100 and level 2 give IDA_D100_2 before
                // truncation.
                docNumber = docNumber + "_" + agglevel.ToString();
            }

            docNumber = docNumber.TruncateDocumentNumber(lastIndexOfUnderscore);

            // The pre-increment makes each call one second earlier than the previous one: 1 s
            // before the current event, then 2 s, and so on. Generated events therefore get
            // distinct timestamps that all precede the current event.
            var timestamp = CurrentEvent.EventDateTimeUtc.AddSeconds(-(++_reducedNumberOfSeconds));

            var disaggregationEvent = new REvent
            {
                EventUid = AppContext.TrackingLocation.Id.NewTlPrefixedKey(),
                EventType = "Disaggregation",
                EventDateTimeUtc = timestamp,
                SyncState = (byte)SyncState.NEW,
                Accuracy = CurrentEvent.Accuracy,
                Latitude = CurrentEvent.Latitude,
                Longitude = CurrentEvent.Longitude,
                UserId = CurrentEvent.UserId,
                DeviceId = AppContext.CurrentDevice.Id
            };

            // The event carries the parent item; the detached child is passed separately to
            // ProcessDisaggregation.
            disaggregationEvent.Items.Add(parentItem);

            var newDocument = new RDocument
            {
                DocumentUid = AppContext.TrackingLocation.Id.NewTlPrefixedKey(),
                DocumentNumber = docNumber,
                CreationDateTimeUtc = timestamp,
                DocumentType = "BriveriaDocument",
                SystemCode = AppContext.TrackingLocation.SystemCode ?? "BRIVERIA",
                IsImplicitDisaggregationDocument = true
            };

            // The new document links back to the document being scanned.
            newDocument.RelatedDocuments.Add(Document);

            // Only the first business entity with type id 2 is copied; when there is none, nothing
            // is added.
            var correspondent = Document.BusinessEntities?.FirstOrDefault(b => b.BusinessEntityTypeId == 2);

            if (correspondent != null)
            {
                newDocument.BusinessEntities.Add(correspondent);
            }

            disaggregationEvent.Document = newDocument;

            // The document is registered with the working documents of the session.
            AppContext.WorkingDocuments.Add(newDocument);

            disaggregationEvent.Finalized = true;
            // The event is stored before ProcessDisaggregation runs on it with the child.
            Realm.Add(disaggregationEvent);

            Realm.ProcessDisaggregation(disaggregationEvent, new List<RItem> { currentCode });
        }

        /// <summary>
        /// Shows a dialog. Blocking mode shows a message box and always returns false, so callers
        /// can reject right after it. Otherwise it asks Yes/No and returns the answer.
        /// </summary>
        public async Task<bool> DisplayMessage(string messageTitle, string messageBody, bool block)
        {
            if (block)
            {
                await NavigationService.MessageBox(messageTitle, messageBody, Resources.Button_Close);
                return false;
            }

            // WaitingForAnswer is true only while the confirmation is open.
            WaitingForAnswer = true;
            var result = await NavigationService.Confirm(messageTitle, messageBody, Resources.Yes, Resources.No);
            WaitingForAnswer = false;
            return result;
        }

        /// <summary>
        /// Rebuilds the visible list and totals, except on the Apy scanner type, where both are
        /// skipped.
        /// </summary>
        public void RefreshGroupList()
        {
            //do we have to refresh the list?
            if (Scanner.GetScannerType() == ScannerType.Apy)
            {
                return;
            }

            SynchronizeList();
            UpdateScannedVsExpectedTotal();
        }

        /// <summary>
        /// Updates the CodeCounter for all Groups
        /// Set both the total scanned and the total expected matches
        /// </summary>
        private void UpdateScannedVsExpectedTotal()
        {
            int tmpTotalItems = 0;
            int tmpTotalOrdered = 0;
            // Both sums stay 0 when there are no groups.
            if (_groups != null && _groups.Count > 0)
            {
                foreach (CodeGroup cg in _groups)
                {

                    // A group with null AllItems contributes neither scanned nor ordered counts.
                    if (cg.AllItems != null)
                    {
                        int nbItems = cg.AllItems.Count;
                        tmpTotalItems += nbItems;
                        int nbItemsOrdered = cg.OrderedItems?.Count ?? 0;
                        tmpTotalOrdered += nbItemsOrdered;
                    }
                }
            }
            CodeCounterValue = tmpTotalItems;
            RaisePropertyChanged("CodeCounterValue");
            CodeCounterExpectedValue = tmpTotalOrdered;
            RaisePropertyChanged("CodeCounterExpectedValue");
            // ShowCodeCounterExpected is also notified so that it is re-read after the expected
            // value changes.
            RaisePropertyChanged("ShowCodeCounterExpected");
        }

        /// <summary>
        /// Returns the lowest MaxNumberUis limit for the current event type among legislations the
        /// device has a feature for. Example: limits 500 and 200 give 200. It returns 0 when there
        /// is no event, no limit or an error.
        /// </summary>
        private int DetermineNumberOfItems()
        {
            if (CurrentEvent == null)
            {
                return 0;
            }

            try
            {
                // The query is deferred, so Convert.ToInt32 runs inside Any and Min, within the
                // try; a non-numeric value is logged and yields 0.
                var allowedQuantities = AppContext.LegislationProperties.Where(x => x.EventName == CurrentEvent.EventType && x.PropertyName == "MaxNumberUis" &&
                      AppContext.CurrentDevice.Features.Any(f => f.FeatureName == x.Legislation))
                .Select(r => Convert.ToInt32(r.PropertyValue));

                if (!allowedQuantities.Any())
                {
                    return 0;
                }

                return allowedQuantities.Min();
            }
            catch (Exception e)
            {
                Logger.LogError(e, "DetermineNumberOfItems Failed!");
            }
            return 0;

        }

        public void NotifyGroupsChanged()
        {
            RaisePropertyChanged("Groups");
        }

        /// <summary>
        /// Clears both the group store and the displayed list; either may be null.
        /// </summary>
        public void ResetGroups()
        {
            _groups?.Clear();
            _groupsList?.Clear();
        }

        /// <summary>
        /// Clears groups, the container reference and the units collection.
        /// </summary>
        public void Dispose()
        {
            ResetGroups();
            Container = null;

            if (_units != null)
            {
                _units.Clear();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// True when nothing is ordered and counting is not by pack unit; in that case only the
        /// plain total counter applies.
        /// </summary>
        private bool IsSimpleCount
        {
            get
            {
                return !AppContext.HasOrderedQuantites && AppContext.CodeCountingMode != CodeCountingModes.PackUnit;
            }
        }

        /// <summary>
        /// The pallet counter shows only when pallets were actually counted; there is no ordered
        /// pallet quantity to check.
        /// </summary>
        public bool IsCounterByPalletVisible
        {
            get
            {
                return !IsSimpleCount && CodeCounterPalletsValue > 0;
            }
        }

        /// <summary>
        /// Shows when cases are ordered or already counted.
        /// </summary>
        public bool IsCounterByCaseVisible
        {
            get
            {
                return !IsSimpleCount && (AppContext.CurrentOrderedCasesQuantity > 0 || CodeCounterCasesValue > 0);
            }
        }

        public bool IsCounterByBundleVisible
        {
            get
            {
                return !IsSimpleCount && (AppContext.CurrentOrderedBundlesQuantity > 0 || CodeCounterBundlesValue > 0);
            }
        }

        public bool IsCounterByPackVisible
        {
            get
            {
                return !IsSimpleCount && (AppContext.CurrentOrderedUnitsQuantity > 0 || CodeCounterUnitsValue > 0);
            }
        }

        public string OrderedCasesValue
        {
            get
            {
                // Example: 3 cases scanned out of 10 ordered gives "3 / 10"; without ordered
                // quantities, just "3".
                if (AppContext.HasOrderedQuantites)
                {
                    return $"{CodeCounterCasesValue} / {AppContext.CurrentOrderedCasesQuantity}";
                }
                return CodeCounterCasesValue.ToString();
            }
        }

        public string OrderedBundlesValue
        {
            get
            {
                if (AppContext.HasOrderedQuantites)
                {
                    return $"{CodeCounterBundlesValue} / {AppContext.CurrentOrderedBundlesQuantity}";
                }
                return CodeCounterBundlesValue.ToString();
            }
        }

        public string OrderedPacksValue
        {
            get
            {
                if (AppContext.HasOrderedQuantites)
                {
                    return $"{CodeCounterUnitsValue} / {AppContext.CurrentOrderedUnitsQuantity}";
                }
                return CodeCounterUnitsValue.ToString();
            }
        }

        public bool HasUndetermined
        {
            get { return CodeCounterUndeterminedValue > 0; }
        }

        #endregion

        /// <summary>
        /// Per-unit-type totals are updated only outside simple count, while the simple counter is
        /// always updated.
        /// </summary>
        private void UpdateTotals(int deltaCount, string productUnitType)
        {
            if (!IsSimpleCount)
            {
                UpdateQuantitiesTotals(productUnitType);
            }
            UpdateSimpleTotals(deltaCount);
        }
        /// <summary>
        /// Enlarges the counter to size 36 and colours it green for an increase, red for a decrease
        /// or black for no change, then restores size 14 and black after six seconds.
        /// </summary>
        private void UpdateSimpleTotals(int deltaCount)
        {
            CodeCounterFontSize = 36;
            RaisePropertyChanged("CodeCounterFontSize");

            if (deltaCount > 0)
            {
                CodeCounterFontColor = Color.DarkGreen;
                RaisePropertyChanged("CodeCounterFontColor");
            }
            else if (deltaCount < 0)
            {
                CodeCounterFontColor = Color.DarkRed;
                RaisePropertyChanged("CodeCounterFontColor");
            }
            else
            {
                CodeCounterFontColor = Color.Black;
                RaisePropertyChanged("CodeCounterFontColor");
            }
            // Each call stamps itself, so only the most recent update may reset the label.
            long labelUpdateId = Environment.TickCount;

            lock (_counterLabelLock)
            {
                _lastCounterLabelUpdateTick = labelUpdateId;
            }

            // After 6000 ms, the reset runs only if no later call has replaced the stamp; earlier
            // delays end without touching the label.
            Task.Delay(6000).ContinueWith(t =>
            {
                bool isLatestRequest = false;
                lock (_counterLabelLock)
                {
                    isLatestRequest = labelUpdateId == _lastCounterLabelUpdateTick;
                }

                if (isLatestRequest)
                {
                    CodeCounterFontSize = 14;
                    RaisePropertyChanged("CodeCounterFontSize");

                    CodeCounterFontColor = Color.Black;
                    RaisePropertyChanged("CodeCounterFontColor");
                }
            });
        }
    }
}
