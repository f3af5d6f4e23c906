/*
 * Checks a freshly scanned group of codes against the current event and the document's tracking
 * rules, and records the outcome as a status on each display item. A missing event or a group that
 * is fully cancelled ends the check early. Next comes a duplicate check, which has three forms:
 * the aggregation parent, the group's stored item, or every display item when master cases are
 * stored. Each item that has a stored record then counts toward a per-event limit, starting from
 * the event's existing count. The document's tracking type decides which ordered-quantity check
 * applies, and an exceeded quantity asks the user whether to continue. A group that gets through
 * every item is finally checked by CanScanCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Communication;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.Logging;
using ObservableComputations;
using Plugin.Iconize;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class CodeCounterViewModel : BasePageViewModel, IDisposable
    {
#pragma warning disable S1541 // Methods and properties should not be too complex
        private async Task Count(CodeCounterItem currentCodes, int quantity)
#pragma warning restore S1541 // Methods and properties should not be too complex
        {
            if (CurrentEvent is null)
            {
                if (currentCodes?.DisplayItems != null && currentCodes.DisplayItems.Any())
                {
                    // Only the first display item is flagged, so that item carries the error for
                    // the whole group.
                    currentCodes.DisplayItems[0].Status = DisplayStatus.Error;
                }
                return;
            }

            //do not perform any checks if all codes were cancelled, meaning they were all reset.
            if (currentCodes.DisplayItems.All(x => x.Status == DisplayStatus.Cancelled))
            {
                // All returns true for an empty list, so an empty group also leaves here and no
                // status changes.
                return;
            }

            //verify if the items was already scan, but only in terms of current event
            var aggregationEvent = CurrentEvent.EventType.Equals("Aggregation", StringComparison.OrdinalIgnoreCase); //just to avoid compare it multiple times it's stored here
            // A non-null value means some stored item already holds this event, and counting stops
            // for the group.
            RItem itemAlreadyScan = null;
            if (aggregationEvent)
            {
                // If either the stored item or its matching aggregation parent is missing, the
                // null-conditional chain falls to false and the scan is treated as new.
                var parentItem = Realm.Find<RItem>(currentCodes.StorageItem.ItemCode);
                // This is null when the event has no items, and the parent lookup below then
                // compares against a null code.
                string eventParentCode = CurrentEvent.Items.FirstOrDefault()?.ItemCode;
                // For aggregation the duplicate check looks at the event's parent (its first item: the container, or the
                // "ParentToBeDefined" placeholder) in the stored item's AggregationParent list, not at the item's own events.
                if (parentItem?.AggregationParent.FirstOrDefault(i => i.ItemCode == eventParentCode)?.Events.Any(e => e.EventUid == CurrentEvent.EventUid) ?? false)
                {
                    itemAlreadyScan = parentItem;
                }
            }
            else if (storeMasterCases.Value == false)
            {
                // Without stored master cases, the check looks up only the group's storage item
                // code.
                var itemReaded = Realm.Find<RItem>(currentCodes.StorageItem.ItemCode);
                if (itemReaded != null && itemReaded.Events.Any(e => e.EventUid == CurrentEvent.EventUid))
                {
                    itemAlreadyScan = itemReaded;
                }
            }
            else
            {
                // With master cases stored, each display item's own code is looked up, and the
                // first one already tied to the event ends the search.
                foreach (var vm in currentCodes.DisplayItems)
                {
                    var itemReaded = Realm.Find<RItem>(vm.RItem?.ItemCode);
                    if (itemReaded != null && itemReaded.Events.Any(e => e.EventUid == CurrentEvent.EventUid))
                    {
                        itemAlreadyScan = itemReaded;
                        break;
                    }
                }
            }

            if (itemAlreadyScan != null)
            {
                // Only the first display item shows the duplicate status, and the other items keep
                // their current status.
                currentCodes.DisplayItems[0].Status = DisplayStatus.AlreadyScanned;
                return;
            }

            // The dictionary starts empty and is filled by the first item whose tracking case
            // needs it. It lives for the whole loop, so quantities added for earlier items in the
            // group count against later ones.
            Dictionary<string, ProductQuantity> orderCountTracked = new Dictionary<string, ProductQuantity>();
            int parentCount;
            if (aggregationEvent)
            {
                //specifically for aggregation events, get the children, and set the count to these children
                //to validate against a limit
                RItem parentToBeDefined =
                    CurrentEvent.Items.FirstOrDefault();
                // Aggregation counts the children already attached to the event's parent (the container or the
                // placeholder). Without that parent the count starts at zero.
                parentCount = parentToBeDefined?.AggregatedChildren.Count ?? 0;
            }
            else
            {
                //if not aggregation event, set the count to the expected items
                parentCount = CurrentEvent.Items.Count;
            }

            //validate if the current number of items that will be part of this event are within the limit
            //found at the device settings object
            int trackedItemsCount = parentCount;
            // Each item is checked in turn. Any early return below leaves later items untouched
            // and skips the final CanScanCode check.
            foreach (var vm in currentCodes.DisplayItems)
            {
                // An item with no stored record is marked Error and does not count toward the
                // limit.
                if (vm.RItem == null)
                {
                    vm.Status = DisplayStatus.Error;
                    continue;
                }

                // A limit of zero or less turns the check off. Example: with a limit of 10 and a
                // parent count of 9, the first item gives 9 + 1 = 10 and passes, while the second
                // gives 11 > 10, which shows the message and stops.
                if (maxNumberOfItems > 0 && trackedItemsCount + 1 > maxNumberOfItems)
                {
                    await DisplayMessage(Resources.MessageBox_ErrorTitle,
                        string.Format(Resources.CodeGroup_LegislationItemLimit, maxNumberOfItems), true);
                    vm.Status = DisplayStatus.Error;
                    return;
                }
                // The count goes up before the tracking type is checked, so items that are not
                // tracked still count toward the limit.
                trackedItemsCount += 1;

                //intentionally none - pass
                if (Document.TrackingType == DocumentTrackingType2.None)
                {
                    vm.Status = DisplayStatus.Success;
                    continue;
                }

                // For product code P1 with localized unit "Bundle", the label is "P1 - Bundle".
                // Without a localized unit it is just "P1".
                var productCodeUnitType = vm.RItem.ProductUnitTypeLocalized != null ? $"{vm.RItem.ProductCode} - {vm.RItem.ProductUnitTypeLocalized}" : vm.RItem.ProductCode;
                // A validator sets allowManual to true when an ordered quantity would be exceeded,
                // and sets question to the message shown to the user.
                var allowManual = false;
                var question = string.Empty;
                var title = Resources.MessageBox_ErrorTitle;
                switch (Document.TrackingType)
                {
                    case DocumentTrackingType2.ProductOnly:
                        {
                            if (!orderCountTracked.Any() && _orderedProductUnits != null)
                            {
                                // Entries are new ProductQuantity objects, so counts changed here
                                // stay in this method's dictionary rather than in the
                                // _orderedProductUnits entries.
                                orderCountTracked = _orderedProductUnits.ToDictionary(entry => entry.Key, entry => new ProductQuantity { AlternateProductCodes = entry.Value.AlternateProductCodes, OrderedUnits = entry.Value.OrderedUnits, TrackedUnits = entry.Value.TrackedUnits });
                            }
                            ValidateItemCodeForOrderInfo(orderCountTracked, vm.RItem, quantity, productCodeUnitType, ref allowManual, ref question);
                            break;
                        }
                    case DocumentTrackingType2.ProductOnlyNoCount:
                        {
                            if (!orderCountTracked.Any() && _orderedProductUnits != null)
                            {
                                orderCountTracked = _orderedProductUnits.ToDictionary(entry => entry.Key, entry => new ProductQuantity { AlternateProductCodes = entry.Value.AlternateProductCodes, OrderedUnits = entry.Value.OrderedUnits, TrackedUnits = entry.Value.TrackedUnits });
                            }
                            // Unlike the counted variant, this check is not given the scanned
                            // quantity.
                            ValidateItemCodeForOrderInfoGtin(orderCountTracked, vm.RItem, productCodeUnitType, ref allowManual, ref question);
                            break;
                        }
                    case DocumentTrackingType2.All:
                        {
                            if (!orderCountTracked.Any())
                            {
                                // The running totals start from the page's current counters, and
                                // the ordered totals come from the application context.
                                orderCountTracked.Add("Shipping Case", new ProductQuantity { OrderedUnits = AppContext.CurrentOrderedCasesQuantity, TrackedUnits = CodeCounterCasesValue });
                                orderCountTracked.Add("Bundle", new ProductQuantity { OrderedUnits = AppContext.CurrentOrderedBundlesQuantity, TrackedUnits = CodeCounterBundlesValue });
                                orderCountTracked.Add("Pack", new ProductQuantity { OrderedUnits = AppContext.CurrentOrderedUnitsQuantity, TrackedUnits = CodeCounterUnitsValue });
                            }

                            // A unit type not listed among these keys skips the quantity check,
                            // and the item ends as Success.
                            if (orderCountTracked.ContainsKey(vm.RItem.ProductUnitType))
                            {
                                var selectedTracked = orderCountTracked[vm.RItem.ProductUnitType];
                                if ((selectedTracked != null) && (vm.RItem.IsShippingCase()))
                                {
                                    //increment by quantity, AppContext for SC, Bundle, SU
                                    if (selectedTracked.TrackedUnits + quantity > AppContext.CurrentOrderedCasesQuantity)
                                    {
                                        // Example: with 5 cases ordered, 4 tracked and a quantity
                                        // of 2, the total 4 + 2 = 6 > 5 raises the question, and
                                        // the tracked total stays at 4. With a quantity of 1 the
                                        // tracked total would become 5.
                                        allowManual = true;
                                        question = string.Format(Resources.CodeGroup_QuantityOnlyReach,
                                        vm.RItem.ProductUnitTypeLocalized);
                                    }
                                    else
                                        selectedTracked.TrackedUnits = selectedTracked.TrackedUnits + quantity;
                                }
                                else if ((selectedTracked != null) && (vm.RItem.IsBundle()))
                                {
                                    //increment by quantity, AppContext for SC, Bundle, SU
                                    if (selectedTracked.TrackedUnits + quantity > AppContext.CurrentOrderedBundlesQuantity)
                                    {
                                        allowManual = true;
                                        question = string.Format(Resources.CodeGroup_QuantityOnlyReach,
                                        vm.RItem.ProductUnitTypeLocalized);
                                    }
                                    else
                                        selectedTracked.TrackedUnits = selectedTracked.TrackedUnits + quantity;
                                }
                                else if ((selectedTracked != null) && (vm.RItem.IsPack()))
                                {
                                    //increment by quantity, AppContext for SC, Bundle, SU
                                    if (selectedTracked.TrackedUnits + quantity > AppContext.CurrentOrderedUnitsQuantity)
                                    {
                                        allowManual = true;
                                        question = string.Format(Resources.CodeGroup_QuantityOnlyReach,
                                        vm.RItem.ProductUnitTypeLocalized);
                                    }
                                    else
                                        selectedTracked.TrackedUnits = selectedTracked.TrackedUnits + quantity;
                                }
                            }
                            break;
                        }
                }

                // In strict order-picking mode the message stays as it is. Otherwise the
                // unexpected-item question is added to the end. The string is built even when no
                // prompt follows.
                question = AppContext.DeviceSettings.IsOrderPickingOnStrictMode ? question : $"{question} {Resources.CodeGroup_UnexpectedItemQuestion}";

                if (allowManual)
                {
                    // The strict-mode flag is passed to the dialog. An answer of true accepts the
                    // extra item.
                    if (await DisplayMessage(title, question, AppContext.DeviceSettings.IsOrderPickingOnStrictMode))
                    {
                        vm.Status = DisplayStatus.Success;
                    }
                    else
                    {
                        // Declining stops the whole group, so later items keep their status and
                        // CanScanCode is never called.
                        vm.Status = DisplayStatus.Error;
                        return;
                    }
                }
                else
                {
                    // Items that stay within their ordered quantities, or that have no matching
                    // entry, are accepted without a prompt.
                    vm.Status = DisplayStatus.Success;
                }
            }
            // This runs only after every item has passed the loop. The event type comes from the
            // page mode, and a refusal flags only the first display item.
            if (!await CanScanCode(currentCodes.StorageItem, Helper.GetEventType(Mode)))
            {
                currentCodes.DisplayItems[0].Status = DisplayStatus.Error;
            }
        }
    }
}
