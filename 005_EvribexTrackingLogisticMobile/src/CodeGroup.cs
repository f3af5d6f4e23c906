/*
 * Keeps one product group of the scan counter: its rows of scanned codes, the expected (ordered)
 * items with the limit they imply, and the colour, icon and quantity text the list shows for the
 * group. AddCode and RemoveCode are the entry points that change state. They update the parent's
 * current event (either its plain item list or the children of its single aggregation parent), the
 * rows in AllItems and the stock un-scan list, then report to the parent view model and raise
 * change notifications. Ordered-item increments and decrements move Limit in step with
 * OrderedItems. Both AddCode and RemoveCode stop early when the parent has no current event.
 */
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.Storage.Extensions;
using Evribex.Tracking.Logistic.Mobile.UI;
using Realms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class CodeGroup : ListViewGroup<CodeGroupItem>
    {
        /// <summary>
        /// The five row colours are set once in the constructor and only StatusColor chooses among
        /// them.
        /// </summary>
        private Color CodeGroupUnknownColor, CodeGroupKnownOverscannedColor, CodeGroupKnownUnfinishedColor, CodeGroupKnownFinishedColor, CodeGroupCurrentColor;

        public CodeGroup(CodeCounterViewModel parent, int unitTypeNbUnits, string unitType, string unitTypeLocalized, int? limit = null)
        {
            // Creation time in ticks seeds the sort key, so a group created later gets a larger
            // OrderBy value.
            this.orderBy = DateTime.Now.Ticks;
            CodeGroupUnknownColor = Color.Crimson;
            CodeGroupKnownOverscannedColor = Color.DarkOrange;
            CodeGroupKnownUnfinishedColor = Color.Gainsboro;
            CodeGroupKnownFinishedColor = Color.ForestGreen;
            CodeGroupCurrentColor = Color.DarkGray;
            AllItems = new ObservableCollection<CodeGroupItem>(new List<CodeGroupItem>());
            this.Limit = limit;
            UnitTypeNbUnits = unitTypeNbUnits;
            UnitType = unitType;
            UnitTypeLocalized = unitTypeLocalized;
            IsExpanded = false;
            SelectProduct = new Command(this.DoSelectProduct);
            Parent = parent;
        }


        /// <summary>
        /// The sort key is renewed whenever the group becomes current, so the most recently current
        /// group holds the largest value.
        /// </summary>
        private long orderBy;
        public long OrderBy
        {
            get
            {
                return orderBy;
            }
        }

        public bool Finished
        {
            get
            {
                // Finished needs the parent to know quantities and Limit to equal the summed
                // Quantity of all rows; a null Limit never matches. For example, Limit 3 with rows
                // of quantity 1, 1 and 1 is finished.
                return Parent.QuantitiesKnown &&
                       (Limit == AllItems.Select(c => c.Item.Quantity).Sum());
            }
        }

        public Command SelectProduct { get; private set; }

        public CodeCounterViewModel Parent { get; }

        public IEnumerable<RItem> Codes
        {
            get
            {
                return AllItems.Select(i => i.Item);
            }
        }

        private int Quantities
        {
            get
            {
                // This counts rows, not their Quantity, so a row holding quantity 4 still adds
                // only 1 here and in StatusColor.
                return AllItems?.Count ?? 0;
            }
        }

        public string InfoQuantities
        {
            get
            {
                // With a limit this gives text such as "2 / 5"; without one it gives just "2".
                return HasLimit ? $"{Quantities} / {this.Limit}" : $"{Quantities}";
            }
        }

        public int OrderedQuantities
        {
            get
            {
                // Sums Quantity over the expected items, giving 0 for a missing or empty list.
                return !OrderedItems.IsNullOrEmpty()
                ? OrderedItems.Select(i => i.Quantity).Sum()
                : 0;
            }
        }

        private static ResolverEngine resolver;
        private static ResolverEngine ResolverEngine
        {
            get
            {
                // Resolved from the dependency service on first use and then shared by every group
                // through the static field.
                return resolver ?? (resolver = DependencyService.Resolve<ResolverEngine>());
            }
        }

        public ImageSource UnitTypeImage
        {
            get
            {
                // The icon is returned only when ApplicationContext.HideUnitTypeIcon is false,
                // because this property negates that flag.
                if (!HideUnitTypeIcon)
                {
                    return null;
                }
                //Unit type is Unknown
                if (UnitType == "Undefined")
                {
                    return CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Packaging.Unknown.png");
                }
                // The three list checks trim the unit type and ignore case. The switch below
                // matches the exact untrimmed text, and any unmatched type falls back to the
                // unknown image.
                if (Constants.UnitTypesConsideredAsShippingCase.Contains(UnitType.Trim(), StringComparer.InvariantCultureIgnoreCase))
                {
                    return CachedImageSource.GetCachedImageSource(String.Format("Evribex.Tracking.Logistic.Mobile.Images.Packaging.{0}.png", "shippingcase"));
                }
                if (Constants.UnitTypesConsideredAsBundle.Contains(UnitType.Trim(), StringComparer.InvariantCultureIgnoreCase))
                {
                    return CachedImageSource.GetCachedImageSource(String.Format("Evribex.Tracking.Logistic.Mobile.Images.Packaging.{0}.png", "bundle"));
                }
                if (Constants.UnitTypesConsideredAsPack.Contains(UnitType.Trim(), StringComparer.InvariantCultureIgnoreCase))
                {
                    return CachedImageSource.GetCachedImageSource(String.Format("Evribex.Tracking.Logistic.Mobile.Images.Packaging.{0}.png", "pack"));
                }

                switch (UnitType)
                {
                    case "Multi Bundle":
                        return CachedImageSource.GetCachedImageSource(String.Format("Evribex.Tracking.Logistic.Mobile.Images.Packaging.{0}.png", "multibundle"));
                    case "Pallet":
                        return CachedImageSource.GetCachedImageSource(String.Format("Evribex.Tracking.Logistic.Mobile.Images.Packaging.{0}.png", "pallet"));
                    case "Watch":
                        return CachedImageSource.GetCachedImageSource(String.Format("Evribex.Tracking.Logistic.Mobile.Images.Packaging.{0}.png", "watch"));
                    case "Carte":
                        return CachedImageSource.GetCachedImageSource(String.Format("Evribex.Tracking.Logistic.Mobile.Images.Packaging.{0}.png", "card"));
                    case "Bottle":
                        return CachedImageSource.GetCachedImageSource(String.Format("Evribex.Tracking.Logistic.Mobile.Images.Packaging.{0}.png", "bottle"));
                    default:
                        return CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Packaging.Unknown.png");
                }
            }
        }

        public int? Limit { get; private set; }
        bool HasLimit
        {
            get
            {
                return Limit != null;
            }
        }

        public string ProductDescription { get; set; }

        public string ProductCodeDisplay { get; set; }

        public string ProductCode { get; set; }

        public bool HideUnitTypeIcon
        {
            get
            {
                return !ApplicationContext.HideUnitTypeIcon;
            }
        }

        public List<string> AlternateProductCodes { get; set; }

        public string Description { get; set; }

        public string UnitType { get; }

        public string UnitTypeLocalized { get; }

        public int UnitTypeNbUnits { get; }

        public string Gtin { get; set; }

        private bool isCurrent;
        public bool IsCurrent
        {
            get
            {
                return isCurrent;
            }
            set
            {
                // Leaving the current state only refreshes the colour; becoming current can also
                // collapse the expanded group and move this group to the top of the sort order.
                isCurrent = value;
                if (isCurrent)
                {
                    //Close group if Finished and changed to IsCurrent = true
                    if (Finished)
                        Parent.ExpandedGroup = null;

                    orderBy = DateTime.Now.Ticks;
                    RaiseCurrentPropertyChanged(nameof(OrderBy));
                }
                // StatusColor is raised on every set because its grey shades depend on isCurrent.
                RaisePropertyChanged(nameof(StatusColor));
            }
        }

        public List<RItem> OrderedItems { get; set; }

        public bool HasDeliveryNoteComment { get => DeliveryNoteComment != null; }

        public string DeliveryNoteComment { get; set; }

        private void DoSelectProduct(object sender)
        {
            this.Parent.SelectedItem = this;

            // A tapped grid item is deselected and its context menu closed only when the parent's
            // container is a scan operation view model.
            var scanOperationVM = this.Parent?.Container as ScanOperationViewModel;
            if (scanOperationVM != null)
            {
                if (scanOperationVM.CodeCounter?.LastTappedItem != null)
                {
                    scanOperationVM.CodeCounter.LastTappedItem.IsSelectedInGrid = false;
                    scanOperationVM.CloseContextMenu();
                }
            }
            // The expand arrow is re-read after selection.
            RaisePropertyChanged(nameof(IsExpandedImage));
        }

        public void AddCode(RItem storageCode, RItem displayCode, bool addtoRealm, bool isInitialization, bool persistScanTime)
        {
            // With no current event nothing is added, neither to storage nor to the rows.
            if (this.Parent.CurrentEvent is null)
                return;

            // when not initializing: add code to Counter.CurrentEvent AND Counter.DocumentUI
            if (!isInitialization)
            {
                RItem parentItem = null;

                //If operation type is aggregation, the Counter won't display aggregated children, but only the parent item.
                if (Parent.CurrentEvent.EventType.Equals(OperationType.Aggregation.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    parentItem = this.Parent.CurrentEvent.Items.FirstOrDefault();
                    if (parentItem is null)
                    {
                        //The codeUI doesn't contain any aggregation container, we know that it has to be of a new type as well. So create an aggregation container for its type.
                        parentItem = new RItem()
                        {
                            ItemCode = "ParentToBeDefined",
                            OriginalItemCode = "ParentToBeDefined",
                        };

                        this.Parent.CurrentEvent.Items.Add(parentItem);
                    }

                    //Aggregate the current item into the parent item
                    parentItem.AggregatedChildren.Add(storageCode);
                }

                //if aggregation was not performed in a parent node
                if (parentItem is null && addtoRealm)
                {
                    if (persistScanTime)
                    {
                        storageCode.ScanTimes.Add(new RScanTime() { EventUid = Parent.CurrentEvent.EventUid, ScanTimeUtc = DateTimeOffset.UtcNow });
                    }

                    storageCode.ScannedQuantity = storageCode.Quantity;

                    Parent.CurrentEvent.Items.Add(storageCode);

                    KeepTraceForStock(storageCode, true);
                }

                // The display copy is marked as fully scanned whether or not storage was touched.
                displayCode.ScannedQuantity = displayCode.Quantity;
            }
            // In any case: Add a code with all the UI stuff that has to show it
            AllItems?.Insert(0, new CodeGroupItem(this, displayCode));
            // The group becomes current even during initialization, but only a live scan notifies
            // the parent and refreshes the count and colour.
            Parent.CurrentGroup = this;
            if (!isInitialization)
            {
                Parent.CodeAdded(this, displayCode.ProductUnitType);
                RaisePropertyChanged(nameof(InfoQuantities));
                RaisePropertyChanged(nameof(StatusColor));
            }
        }

        public async Task<bool> RemoveCode(RItem storageCode, RItem displayCode, bool isLast, bool forceDelete)
        {
            if (this.Parent.CurrentEvent is null)
                return false;

            // Remove a code with all the UI stuff that has to show it
            CodeGroupItem codeToRemove = AllItems.FirstOrDefault(x => x.Item.ItemCode == displayCode.ItemCode);

            if (codeToRemove is null)
                return false;

            // A code that cannot be removed from the current event is left in place, and the
            // warning dialog's answer is returned as the result.
            if (!storageCode.IsRemovable(Parent.CurrentEvent))
            {
                return await Parent.DisplayMessage(Resources.MessageBox_WarningTitle, $"{Resources.CodeCount_OtherEventBody}\n{displayCode.DisplayItemCode}", true);
            }

            // The unit type is captured before the row may be removed, so CodeRemoved still
            // receives it.
            var removedProductUnitType = codeToRemove.Item.ProductUnitType;

            // Fractioned means the item type descriptor is marked unlabelled. A missing realm or
            // descriptor yields null, which counts as not fractioned and leads to full removal.
            var isFractioned = this.Parent.CurrentEvent.Realm?.Find<RItemTypeDescriptor>(codeToRemove.Item.ItemTypeId)?.IsUnlabelled;
            // Full removal happens when forced, when the item is labelled, or when at most one
            // unit is left; otherwise one unit is taken off. For example, an unlabelled row with
            // quantity 5 drops to 4 and stays visible.
            if (forceDelete || !isFractioned.GetValueOrDefault() || codeToRemove.Item.Quantity <= 1)
            {
                AllItems?.Remove(codeToRemove);

                // Only the scan time recorded for this event is dropped; scan times from other
                // events stay.
                RScanTime scanTimeToRemove = storageCode.ScanTimes.FirstOrDefault(x => x.EventUid == Parent.CurrentEvent.EventUid);
                if (scanTimeToRemove != null)
                    storageCode.ScanTimes.Remove(scanTimeToRemove);

                if (!Parent.CurrentEvent.EventType.Equals(OperationType.Aggregation.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    RItem itemToRemove = Parent.CurrentEvent.Items.FirstOrDefault(x => x.ItemCode == storageCode.ItemCode);
                    // Outside aggregation the event item is removed only when isLast is true. It
                    // is deleted from the realm with its dependants only when it has no aggregated
                    // children.
                    if (itemToRemove != null && isLast)
                    {
                        Parent.CurrentEvent.Items.Remove(itemToRemove);
                        KeepTraceForStock(itemToRemove, false);

                        if (!itemToRemove.AggregatedChildren.Any())
                            Parent.CurrentEvent.Realm?.RemoveCascade(itemToRemove, true);
                    }
                }
                else
                {
                    var parentItem = Parent.CurrentEvent.Items.FirstOrDefault();
                    if (parentItem != null)
                    {
                        // In aggregation the code is detached from the first event item. It is
                        // deleted from the realm only if it is orphaned and has no children of its
                        // own.
                        var itemToRemove = parentItem.AggregatedChildren.FirstOrDefault(x => x.ItemCode == storageCode.ItemCode);
                        if (itemToRemove != null)
                        {
                            KeepTraceForStock(itemToRemove, false);

                            parentItem.AggregatedChildren.Remove(itemToRemove);
                            if (itemToRemove.Orphaned && !itemToRemove.AggregatedChildren.Any())
                                Parent.CurrentEvent.Realm?.RemoveCascade(itemToRemove, true);
                        }
                    }
                }
            }
            else
            {
                codeToRemove.Item.Quantity -= 1;
            }

            // This runs after both full removal and decrement, so the parent is notified and the
            // count and colour refresh either way.
            Parent.CurrentGroup = this;
            Parent.CodeRemoved(this, removedProductUnitType);
            RaisePropertyChanged(nameof(InfoQuantities));
            RaisePropertyChanged(nameof(StatusColor));
            return true;
        }
        public Color StatusColor
        {
            get
            {
                // A null document also makes both comparisons true and takes this branch. Under
                // None or Until tracking the colour shows only whether the group is current.
                if (
                    Parent.Document?.TrackingType != DocumentTrackingType2.None
                    && Parent.Document?.TrackingType != DocumentTrackingType2.Until
                )
                {
                    if (HasLimit)
                    {
                        int quantities = Quantities;
                        // This compares Limit with the row count. For example, with Limit 5, five
                        // rows give the finished colour, six give the overscanned colour, and
                        // three give the current or unfinished grey.
                        if (Limit == quantities)
                            return CodeGroupKnownFinishedColor;
                        else if (Limit < quantities)
                            return CodeGroupKnownOverscannedColor;
                        else
                        {
                            if (isCurrent)
                                return CodeGroupCurrentColor;
                            else
                                return CodeGroupKnownUnfinishedColor;
                        }
                    }
                    else
                        return CodeGroupUnknownColor;
                }
                else
                {
                    if (isCurrent)
                        return CodeGroupCurrentColor;
                    else
                        return CodeGroupKnownUnfinishedColor;
                }
            }
        }

        public ImageSource IsExpandedImage
        {
            get
            {
                // The up arrow needs the group to be expanded and to hold at least one row; an
                // empty expanded group shows the down arrow.
                if (IsExpanded && AllItems.Any())
                    return CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.AutoCompleteControl.ArrowUp.png");
                else
                    return CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.AutoCompleteControl.ArrowDown.png");
            }
        }

        /// <summary>
        /// Removes the first n code from the expected list
        /// </summary>
        public bool DecrementOrderedItems(int count)
        {
            if (OrderedItems.IsNullOrEmpty())
                return false;

            // The count is clamped to the list size, and Limit drops by the clamped amount. For
            // example, 3 expected items and a count of 5 remove all 3, take Limit from 3 to 0 and
            // return true. A negative count makes RemoveRange throw, and a null Limit stays null.
            count = Math.Min(OrderedItems.Count, count);
            OrderedItems.RemoveRange(0, count);
            Limit -= count;

            RaisePropertyChanged(nameof(InfoQuantities));
            RaisePropertyChanged(nameof(StatusColor));
            // The result is true only when the expected list is now empty.
            return OrderedItems.Count == 0;
        }

        /// <summary>
        /// Adds a new item to the expected list
        /// </summary>
        public void IncrementOrderedItems(int? count)
        {
            // An existing expected item is needed as the template, so a null count or an empty
            // list changes nothing.
            if (count is null || OrderedItems.IsNullOrEmpty())
                return;

            var sampleItem = OrderedItems.First();

            // Each new expected item copies the product fields of the first one. A missing
            // localized unit type falls back to the localized "Undefined" text. A negative count
            // makes Enumerable.Range throw.
            OrderedItems.AddRange(Enumerable.Range(0, (int)count).Select(i =>
                new RItem
                {
                    ProductBarcode = sampleItem.ProductBarcode,
                    ProductCode = sampleItem.ProductCode,
                    ProductUnitType = sampleItem.ProductUnitType,
                    ProductUnitTypeLocalized = sampleItem.ProductUnitTypeLocalized ?? ResourceHelper.GetUnitTypeLocalized("Undefined"),
                    ProductNbUnits = sampleItem.ProductNbUnits,
                    ProductDescription = sampleItem.ProductDescription,
                    ProductBarcodeVariant = sampleItem.ProductBarcodeVariant,
                    ProductCodeDisplay = sampleItem.ProductCodeDisplay
                }
            ));

            // Limit grows by the same count; a null Limit stays null.
            Limit += count;

            RaisePropertyChanged(nameof(InfoQuantities));
            RaisePropertyChanged(nameof(StatusColor));
        }

        private void KeepTraceForStock(RItem scannedItem, bool codeAdded)
        {
            // Stock operations with a container are the only ones traced. An unscan records the
            // code, and a later scan of the same code takes one entry back out.
            if (App.Current.Context.CurrentOperationType == OperationType.Stock && this.Parent.Container != null)
            {
                if (!codeAdded)
                {
                    this.Parent.Container.OperationContext.UnScanStockItemCodes.Add(scannedItem.ItemCode);
                }
                else if (this.Parent.Container.OperationContext.UnScanStockItemCodes.Contains(scannedItem.ItemCode))
                {
                    this.Parent.Container.OperationContext.UnScanStockItemCodes.Remove(scannedItem.ItemCode);
                }
            }
        }
    }
}
