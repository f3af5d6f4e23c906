/*
 * Tracks scanned codes against what a document expects, for display on a counting page. The
 * private constructor picks or creates the current event and builds the group collections. The
 * public constructors then either take ordered items directly or derive them from ordered
 * quantities, splitting each order line into whole packages from largest to smallest, tallying
 * scanned units per product and passing both lists to InitializeCodeGroups. Groups are held in a
 * plain list, mirrored into an observable list by SynchronizeList, and shown through a live
 * ordering. Bindable counter values and colours, plus single-flag expanded and current groups,
 * serve the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Common;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.UI;
using Realms;
using Xamarin.Forms;
using Microsoft.Extensions.Logging;
using ObservableComputations;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Logistic.Mobile.Model;
using Color = System.Drawing.Color;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class CodeCounterViewModel : BasePageViewModel, IDisposable
    {
        #region Fields
        private Realm realmSTock;
        /// <summary>
        /// Resolved from the global RealmStockGate on first access and cached in realmSTock
        /// afterwards.
        /// </summary>
        private Realm RealmStock => realmSTock ?? (realmSTock = DependencyService.Resolve<RealmStockGate>(DependencyFetchTarget.GlobalInstance).MainUiRealm);

        /// <summary>
        /// Assigned from the document's realm only by the constructor that takes ordered
        /// quantities.
        /// </summary>
        private Realm realm;
        private bool _hadInfo;
        #endregion

        /// <summary>
        /// Warns about a repeated stock movement. It applies only when the event type affects stock
        /// under the device's stock-control setting and a descriptor comes back. Otherwise the
        /// result is true.
        /// </summary>
        public async Task<bool> IsOkForBasicStock(RItem currentCode, string eventType)
        {
            if (LastItemMovement.HasMovementImpact(AppContext.Realm, AppContext.DeviceSettings.StockControl,
                eventType,
                out REventTypeDescriptor eventDescriptor) && eventDescriptor != null)
            {
                // The last stock movement is looked up by item code in the stock realm, not the
                // main realm.
                RLastItemStockMovement lastItemStockMovement = RealmStock.Find<RLastItemStockMovement>(currentCode.ItemCode);
                // A warning is needed when the last movement has the same delta as this event,
                // e.g. -1 and -1 for a second exit. Codes the container lists in
                // UnScanStockItemCodes are exempt.
                if (lastItemStockMovement != null &&
                    eventDescriptor.StockQuantitiesDelta == lastItemStockMovement.Delta &&
                    !(Container?.OperationContext != null && Container.OperationContext.UnScanStockItemCodes
                        .Contains(currentCode.ItemCode)))
                {
                    // A negative delta selects the "already left" message, otherwise the "already
                    // registered" one. The caller gets whatever DisplayMessage returns.
                    return await DisplayMessage(Evribex.Tracking.Logistic.Mobile.Properties.Resources.MessageBox_WarningTitle,
                        string.Format(
                            lastItemStockMovement.Delta < 0
                                ? Evribex.Tracking.Logistic.Mobile.Properties.Resources.CodeGroup_AlreadyScannedLeftBody
                                : Evribex.Tracking.Logistic.Mobile.Properties.Resources.CodeGroup_AlreadyScannedRegisteredBody,
                            ResourceHelper.GetModeFromResources(Mode), currentCode.ItemCode), true);
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the comment of the first quantity line whose product code matches
        /// case-insensitively. It looks only in the first related document that has any quantities,
        /// and returns null when there are no related documents, none with quantities, or no match.
        /// </summary>
        public string GetDeliveryNoteComment(string productCode)
        {
            IList<RDocument> relatedDocuments = Document.RelatedDocuments;
            if (relatedDocuments == null)
            {
                return null;
            }

            RDocument deliveryNoteDocument = relatedDocuments.FirstOrDefault(d => !d.Quantities.IsNullOrEmpty());
            if (deliveryNoteDocument == null)
            {
                return null;
            }

            RDocQuantity first = deliveryNoteDocument.Quantities.Where(dq =>
                dq.ProductCode.Equals(productCode, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
            return first?.Comment;
        }

        /// <summary>
        /// Cache the Lazy evaluation of StoreMasterCases
        /// The first time the property is evaluated, the StoreMasterCases method is called.
        /// Further calls use the same value.
        /// https://docs.microsoft.com/en-us/dotnet/framework/performance/lazy-initialization
        /// </summary>
        private Lazy<bool> storeMasterCases { get; set; }
        #region ProductTracking helper

        /// <summary>
        /// The lookup key is the barcode under TrackOnBarCodes and the product code otherwise. Both
        /// are compared against the product-code keys and alternate codes of _orderedProductUnits.
        /// </summary>
        private bool IsProductTracked(string productCode, string productBarcode)
        {
            string productKey = productCode;
            if (Document.TrackingType == DocumentTrackingType2.TrackOnBarCodes)
            {
                productKey = productBarcode;
            }

            // A direct key hit counts only for the two tracking types and a non-empty key. Any
            // other tracking type, or a null dictionary as in the ordered-items constructor, ends
            // in false.
            if (Document != null &&
                _orderedProductUnits != null &&
                (Document.TrackingType == DocumentTrackingType2.TrackOnRegPoints
                 || Document.TrackingType == DocumentTrackingType2.TrackOnBarCodes)
                && (!string.IsNullOrEmpty(productKey) && _orderedProductUnits.ContainsKey(productKey)))
            {
                return true;
            }

            if (Document != null && _orderedProductUnits != null)
            {
                if (Document.TrackingType == DocumentTrackingType2.TrackOnRegPoints
                    || Document.TrackingType == DocumentTrackingType2.TrackOnBarCodes)
                {
                    if (!string.IsNullOrEmpty(productKey))
                    {
                        // Fallback: the key is tracked if some ordered entry lists it among its
                        // alternate product codes, e.g. an alternate "B" mapped to master "A".
                        ProductQuantity productQuantity = (_orderedProductUnits.Values?.FirstOrDefault(at =>
                            at.AlternateProductCodes?.Contains(productKey) == true));

                        return productQuantity != null;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the ordered entry first by exact key, then by alternate code. On false the out
        /// value is a fresh ProductQuantity attached to nothing, so changes to it are lost.
        /// </summary>
        private bool TryGetOrderedProductUnitsByProductCode(string productKey, out ProductQuantity productQuantity)
        {
            productQuantity = new ProductQuantity();
            if (_orderedProductUnits == null)
            {
                return false;
            }
            ProductQuantity productUnits = _orderedProductUnits.ContainsKey(productKey)
                ? _orderedProductUnits[productKey]
                : _orderedProductUnits.Values.FirstOrDefault(pq => pq.AlternateProductCodes?.Contains(productKey) == true);

            if (productUnits == null)
            {
                return false;
            }
            productQuantity = productUnits;
            return true;
        }

        #endregion ProductTracking helper

        #region Properties

        /// <summary>
        /// Set before anything else in the private constructor, and replaced by an empty RDocument
        /// if that constructor fails.
        /// </summary>
        public RDocument Document { get; set; }
        /// <summary>
        /// Either the newest unfinished local event of the document or one created for this
        /// session.
        /// </summary>
        public REvent CurrentEvent { get; set; }

        /// <summary>
        /// True if the quantities are known independently from the scanned items,
        /// i.e for all document productions involving re-arrangements.
        /// </summary>
        public bool QuantitiesKnown { get; set; }


        /// <summary>
        /// A null value is treated as false by SelectedItem, which disables inline expansion.
        /// </summary>
        public bool? ExpandGroupsInline { get; set; }

        public ScanModes Mode { get; set; }

        /// <summary>
        /// True when any group has codes or a non-empty ordered-item list.
        /// </summary>
        public bool HasInfo
        {
            get { return _groups.Any(g => g.Codes.Count() > 0 || (g.OrderedItems != null && g.OrderedItems.Any())); }
        }

        /// <summary>
        /// Exposes the ordered live view of _groupsList rather than the list itself. The view has a
        /// higher OrderBy first because it sorts on its negation.
        /// </summary>
        public ObservableCollection<CodeGroup> Groups
        {
            get { return _sortedGroups; }
        }

        /// <summary>
        /// Makes _groupsList match _groups: it adds missing groups in one batch, then removes stale
        /// ones. Both sets are copied with ToList before the observable list is changed.
        /// </summary>
        private void SynchronizeList()
        {
            if (_groupsList != null)
            {
                var toAdd = _groups.Except(_groupsList).ToList();
                // A batch of more than one group raises a single Reset; a single group raises Add.
                _groupsList.AddRange(toAdd,
                    toAdd.Count > 1 ? NotifyCollectionChangedAction.Reset : NotifyCollectionChangedAction.Add);

                foreach (var toRemove in _groupsList.Except(_groups).ToList())
                {
                    _groupsList.Remove(toRemove);
                }
            }
        }

        /// <summary>
        /// Only one group carries IsExpanded at a time. The old group's flag is cleared before the
        /// new one is set, and null collapses all groups.
        /// </summary>
        public virtual CodeGroup ExpandedGroup
        {
            get => _expandedGroup;
            set
            {
                if (_expandedGroup != null)
                {
                    _expandedGroup.IsExpanded = false;
                }

                _expandedGroup = value;

                if (_expandedGroup != null)
                {
                    _expandedGroup.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Keeps IsCurrent on at most one group. Assigning the same group again is ignored.
        /// </summary>
        public CodeGroup CurrentGroup
        {
            get => _currentGroup;
            set
            {
                if (value != _currentGroup)
                {
                    if (_currentGroup != null)
                    {
                        _currentGroup.IsCurrent = false;
                    }

                    _currentGroup = value;

                    if (_currentGroup != null)
                    {
                        _currentGroup.IsCurrent = true;
                    }
                }
            }
        }

        /// <summary>
        /// The getter always returns null, so a bound list never keeps a selection. The setter only
        /// acts when inline expansion is on: tapping the expanded group collapses it, and tapping
        /// another group expands it instead.
        /// </summary>
        public object SelectedItem
        {
            get => null;
            set
            {
                if (ExpandGroupsInline.GetValueOrDefault())
                {
                    var g = value as CodeGroup;
                    if (g != null)
                    {
                        if (ExpandedGroup == g)
                        {
                            ExpandedGroup = null;
                        }
                        else
                        {
                            ExpandedGroup = g;
                        }
                    }

                    RaiseCurrentPropertyChanged();
                }
            }
        }

        int _codeCounterValue;

        public int CodeCounterValue
        {
            get => _codeCounterValue;
            set => SetProperty(ref _codeCounterValue, value);
        }

        int _codeCounterExpectedValue;

        public int CodeCounterExpectedValue
        {
            get => _codeCounterExpectedValue;
            set => SetProperty(ref _codeCounterExpectedValue, value);
        }

        /// <summary>
        /// Derived from the expected value, so the setter ignores assignments. It is true only for
        /// an expected count above zero.
        /// </summary>
        public bool ShowCodeCounterExpected
        {
            get => _codeCounterExpectedValue > 0;
            set { }
        }

        /// <summary>
        /// Starting font size for the counter until a caller sets another.
        /// </summary>
        int _codeCounterFontSize = 14;

        public int CodeCounterFontSize
        {
            get => _codeCounterFontSize;
            set => SetProperty(ref _codeCounterFontSize, value);
        }

        /// <summary>
        /// Color is aliased to System.Drawing.Color because Xamarin.Forms, also imported, defines
        /// its own Color type.
        /// </summary>
        Color _codeCounterFontColor = Color.Black;

        public Color CodeCounterFontColor
        {
            get => _codeCounterFontColor;
            set => SetProperty(ref _codeCounterFontColor, value);
        }

        int _codeCounterUnitsValue;

        public int CodeCounterUnitsValue
        {
            get => _codeCounterUnitsValue;
            set => SetProperty(ref _codeCounterUnitsValue, value);
        }

        Color _codeCounterUnitsFontColor = Color.Black;

        public Color CodeCounterUnitsFontColor
        {
            get => _codeCounterUnitsFontColor;
            set => SetProperty(ref _codeCounterUnitsFontColor, value);
        }

        int _codeCounterBundlesValue;

        public int CodeCounterBundlesValue
        {
            get => _codeCounterBundlesValue;
            set => SetProperty(ref _codeCounterBundlesValue, value);
        }

        Color _codeCounterBundlesFontColor = Color.Black;

        public Color CodeCounterBundlesFontColor
        {
            get => _codeCounterBundlesFontColor;
            set => SetProperty(ref _codeCounterBundlesFontColor, value);
        }

        int _codeCounterCasesValue;

        public int CodeCounterCasesValue
        {
            get => _codeCounterCasesValue;
            set => SetProperty(ref _codeCounterCasesValue, value);
        }

        Color _codeCounterCasesFontColor = Color.Black;

        public Color CodeCounterCasesFontColor
        {
            get => _codeCounterCasesFontColor;
            set => SetProperty(ref _codeCounterCasesFontColor, value);
        }

        int _codeCounterPalletsValue;

        public int CodeCounterPalletsValue
        {
            get => _codeCounterPalletsValue;
            set => SetProperty(ref _codeCounterPalletsValue, value);
        }

        int _codeCounterUndeterminedValue;

        public int CodeCounterUndeterminedValue
        {
            get => _codeCounterUndeterminedValue;
            set => SetProperty(ref _codeCounterUndeterminedValue, value);
        }

        readonly object _counterLabelLock = new object();

        /// <summary>
        /// Set by the private constructor. IsOkForBasicStock reads its OperationContext for codes
        /// exempt from the repeat warning.
        /// </summary>
        public BaseOperationViewModel Container { get; private set; }
        /// <summary>
        /// Master list of groups. It, _groupsList and _sortedGroups stay null when the constructor
        /// receives a null document.
        /// </summary>
        readonly List<CodeGroup> _groups;
        readonly ObservableRangeCollection<CodeGroup> _groupsList;
        /// <summary>
        /// Ordering kept up to date by ObservableComputations from _groupsList and registered with
        /// OcConsumer.
        /// </summary>
        readonly CollectionComputing<CodeGroup> _sortedGroups;
        CodeGroup _expandedGroup; // This group is always visible
        CodeGroup _currentGroup; // The group that contains the item currently being scanned
        readonly Dictionary<string, Unit> _units; // Cache of Unit's corresponding to current quantity objects

        private long? _lastCounterLabelUpdateTick;

        //ProductCode,ProductDetails
        //filld only if a documets is available
        readonly Dictionary<string, ProductQuantity> _orderedProductUnits;

        /// <summary>
        /// Placeholder items, one per expected package, built from ordered quantities.
        /// </summary>
        readonly List<RItem> _orderedProductItems;

        /// <summary>
        /// This is a tactical workaround.Implementation details like this shouldn't be in the ViewModel
        /// </summary>
        private int _reducedNumberOfSeconds = 0;

        /// <summary>
        /// Shared by all instances and resolved once through ResolverEngine.
        /// </summary>
        static ResolverEngine resolver;

        static ResolverEngine ResolverEngine
        {
            get
            {
                return resolver ?? (resolver = DependencyService.Resolve<ResolverEngine>(DependencyFetchTarget.GlobalInstance));
            }
        }

        /// <summary>
        /// Consumer that the _sortedGroups computation is attached to through For.
        /// </summary>
        internal readonly OcConsumer OcConsumer = new OcConsumer();
        #endregion

        #region Constructors

        /// <summary>
        /// Shared setup for both public constructors. It catches its own exceptions, so the chained
        /// constructor body still runs after a failure or the early return for a null document.
        /// </summary>
        private CodeCounterViewModel(RDocument document, ScanModes mode, ScanOperationViewModel container, IScannerManager scannerManager) : base(container.Logger)
        {
            ScannerManager = scannerManager;
            // StoreMasterCases runs only when storeMasterCases.Value is first read, and the result
            // is reused afterwards.
            storeMasterCases = new Lazy<bool>(() => StoreMasterCases());
            try
            {
                Container = container;
                Document = document;
                // With no document, Mode, the collections and CurrentEvent are left unset.
                if (document == null)
                {
                    return;
                }

                Mode = mode;

                _groups = new List<CodeGroup>();
                _groupsList = new ObservableRangeCollection<CodeGroup>();
                _sortedGroups = _groupsList.Ordering(cg => -cg.OrderBy).For(OcConsumer);
                _units = new Dictionary<string, Unit>();
                // Resumes the most recent local event, by UTC time, that is still in progress or
                // synchronizing.
                CurrentEvent = Document.LocalEvents?.OrderByDescending(e => e.EventDateTimeUtc)
                    .FirstOrDefault(e =>
                        e.SyncState == SyncState.InProgress || e.SyncState == SyncState.Synchronizing);
                if (CurrentEvent == null)
                {
                    // Otherwise it starts a new event for the mode's event type. The event gets a
                    // key prefixed by the tracking location and a timestamp with microseconds
                    // removed, and is added to the realm with update set to false.
                    CurrentEvent = new REvent
                    {
                        EventType = Helper.GetEventType(Mode),
                        EventUid = AppContext.TrackingLocation.Id.NewTlPrefixedKey(),
                        EventDateTimeUtc = DateTimeOffset.UtcNow.RemoveMicroseconds(),
                        Document = Document,
                        UserId = AppContext.CurrentActiveUser?.Id,
                        DeviceId = AppContext.CurrentDevice?.Id
                    };
                    Realm.Add(CurrentEvent, update: false);
                }

                maxNumberOfItems = DetermineNumberOfItems();
            }
            catch (Exception exception)
            {
                // After a failure the document is swapped for an empty one, the error is logged
                // and a generic error box is shown.
                Document = new RDocument();
                Logger.LogError(exception, "CodeCounterViewModel:contructor:1");
                UIService.MessageBox(Evribex.Tracking.Logistic.Mobile.Properties.Resources.MessageBox_ErrorTitle, Evribex.Tracking.Logistic.Mobile.Properties.Resources.ScanOperation_GenericErrorDescription, Evribex.Tracking.Logistic.Mobile.Properties.Resources.Button_Close, 3000);
            }
        }

        /// <summary>
        /// Computed by DetermineNumberOfItems at the end of the private constructor.
        /// </summary>
        private int maxNumberOfItems;

        /// <summary>
        /// Takes ordered items as given. _orderedProductUnits stays null here, so IsProductTracked
        /// returns false and TryGetOrderedProductUnitsByProductCode finds nothing.
        /// </summary>
        public CodeCounterViewModel(RDocument document, ScanModes mode, List<RItem> trackedItems, List<RItem> orderedItems, ScanOperationViewModel container, IScannerManager scannerManager)
            : this(document, mode, container, scannerManager)
        {
            try
            {
                var trackingCodes = trackedItems;
                var theOrderedItems = orderedItems;
                InitializeCodeGroups(theOrderedItems, trackingCodes);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "CodeCounterViewModel:contructor:2");
                UIService.MessageBox(Evribex.Tracking.Logistic.Mobile.Properties.Resources.MessageBox_ErrorTitle, Evribex.Tracking.Logistic.Mobile.Properties.Resources.ScanOperation_GenericErrorDescription, Evribex.Tracking.Logistic.Mobile.Properties.Resources.Button_Close, 3000);
            }
        }

        public CodeCounterViewModel(RDocument document,
            ScanModes mode,
            List<RItem> trackedItems,
            IList<RDocQuantity> orderedProducts,
            ScanOperationViewModel container,
            IScannerManager scannerManager)
            : this(document, mode, container, scannerManager)
        {
            try
            {
                realm = document.Realm;
                // Groups order lines by product code and sums their quantities, so duplicate lines
                // merge. Alternate codes come from mappings whose master code matches
                // case-insensitively, and ToList runs the Realm query before Select projects in
                // memory. Null input gives an empty dictionary.
                _orderedProductUnits = orderedProducts
                    ?.GroupBy(p => p.ProductCode)
                    .ToDictionary(grp => grp.Key,
                    grp => new ProductQuantity()
                    {
                        OrderedUnits = grp.Sum(p => p.OrderedQuantity),
                        TrackedUnits = 0,
                        AlternateProductCodes = Realm.All<RProductMapping>()
                                    .Where(pm => pm.MasterProductCode.Equals(grp.Key, StringComparison.OrdinalIgnoreCase))
                                    .ToList()
                                    .Select(pm => pm.AlternateProductCode)
                                    .ToList()
                    })
                ?? new Dictionary<string, ProductQuantity>();

                // A catch-all entry for scans whose product is unknown. Its ordered count is the
                // number of order lines, e.g. 3 lines give 3, or 1 when there are none. An
                // existing "Unknown" key is kept.
                if (!_orderedProductUnits.ContainsKey("Unknown"))
                {
                    _orderedProductUnits.Add("Unknown", new ProductQuantity()
                    {
                        OrderedUnits = orderedProducts?.Count ?? 1
                    });
                }

                _orderedProductItems = new List<RItem>();

                if (orderedProducts != null)
                {
                    foreach (RDocQuantity dq in orderedProducts)
                    {
                        // Non-deleted packagings of the product, largest unit count first and
                        // newest valid-from date first among equals.
                        List<RProduct> products = Realm.All<RProduct>()
                                                                .Where(p => p.ProductCode == dq.ProductCode &&
                                                                    !p.IsDeleted)
                                                                .OrderByDescending(p => p.NbUnits)
                                                                .ThenByDescending(p => p.ValidFromDate)
                                                                .ToList();

                        // With no packaging known, one undefined single-unit item is made per
                        // ordered unit. The cast truncates, so 2.5 ordered gives 2 items.
                        if (products == null || !products.Any())
                        {
                            _orderedProductItems.AddRange(
                                Enumerable.Range(0, (int)dq.OrderedQuantity).Select(i =>
                                    new RItem()
                                    {
                                        ProductBarcode = "Unknown",
                                        ProductCode = dq.ProductCode,
                                        ProductCodeDisplay = ResolverEngine.BuildProductCode(dq.ProductCode, string.Empty, string.Empty),
                                        ProductUnitType = "Undefined",
                                        ProductDescription = "Undefined",
                                        ProductNbUnits = 1,
                                        ProductUnitTypeLocalized = ResourceHelper.GetUnitTypeLocalized("Undefined")
                                    }));
                            continue;
                        }

                        // Greedy split into whole packages. For 25 units with sizes 12, 6 and 1:
                        // 12 gives 2 items and leaves 1, 6 gives none, and 1 gives 1 item and
                        // leaves 0. Units smaller than the smallest size stay uncovered.
                        decimal remainingUnits = dq.OrderedQuantity;
                        foreach (var product in products)
                        {
                            if (remainingUnits <= 0)
                            {
                                break;
                            }

                            int topCount = (int)(remainingUnits / product.NbUnits);
                            var roundedUpRemainingUnits =
                                Convert.ToDecimal(Math.Floor(remainingUnits / product.NbUnits) * product.NbUnits);

                            _orderedProductItems.AddRange(Enumerable.Range(0, topCount).Select(i => new RItem()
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

                            // roundedUpRemainingUnits is the floored multiple already covered,
                            // e.g. 24 of 25, so what remains is the rest.
                            remainingUnits -= roundedUpRemainingUnits;
                        }
                    }
                }

                // Products are cached by code and unit type, including null results, so each
                // combination is queried once.
                Dictionary<string, RProduct> productCache = new Dictionary<string, RProduct>();
                foreach (var item in trackedItems)
                {
                    // Only scans that IsProductTracked accepts are counted.
                    if (IsProductTracked(item.ProductCode, item.ProductBarcode))
                    {
                        RProduct product;
                        string key = item.ProductCode + "_" + item.ProductUnitType;
                        if (!productCache.TryGetValue(key, out product))
                        {
                            product = AppContext.Realm.All<RProduct>()
                                .FirstOrDefault(p => p.ProductCode == item.ProductCode && p.UnitTypeName == item.ProductUnitType && !p.IsDeleted);
                            productCache.Add(key, product);
                        }

                        if (product == null)
                        {
                            // if the product is not known in the product table, we cannot determine the correct number of
                            // units of this product and since one product item has been scanned it is tracked as "Unknown"
                            _orderedProductUnits["Unknown"].TrackedUnits++;
                        }
                        else
                        {
                            // Units are credited to the ordered entry found by code or alternate
                            // code: a 12-unit case scanned with quantity 2 adds 24. Scans matching
                            // no entry add nothing.
                            if (TryGetOrderedProductUnitsByProductCode(product.ProductCode, out ProductQuantity productUnits))
                            {
                                productUnits.TrackedUnits += product.NbUnits * item.Quantity;
                            }
                        }
                    }
                }
                // The derived placeholder items replace the ordered items that the other
                // constructor receives directly.
                var trackingCodes = trackedItems;
                var theOrderedItems = _orderedProductItems;
                InitializeCodeGroups(theOrderedItems, trackingCodes);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "CodeCounterViewModel:contructor:3");
                UIService.MessageBox(Evribex.Tracking.Logistic.Mobile.Properties.Resources.MessageBox_ErrorTitle, Evribex.Tracking.Logistic.Mobile.Properties.Resources.ScanOperation_GenericErrorDescription, Evribex.Tracking.Logistic.Mobile.Properties.Resources.Button_Close, 3000);
            }
        }
        #endregion

    }
}
