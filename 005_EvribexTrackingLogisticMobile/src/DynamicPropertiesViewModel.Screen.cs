/*
 * Runs the preparation screen, where the fields of an operation's template are collected before
 * scanning. The caller first sets the mode with InScanMode. InitializeOperation then loads the
 * template and subscribes to each field's validity changes; the scanning, focusing, suggestion and
 * Next members all work through InputsRootObject, which InitializeOperation sets. The Populate
 * helpers fill the fields a scanned code matches and return the inputs they changed, or null when
 * none match, and HandleUpdatedInput revalidates changed inputs and picks the scanner
 * notification. Validity changes come back as category status events and IsNextButtonEnabled
 * notifications. Next turns the fields into a working document and opens the screen chosen by the
 * scan mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Geolocation;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Images;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Xamarin.Forms;
using DynamicBarcode = Evribex.Tracking.Logistic.Mobile.Model.DynamicBarcode;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// The preparation screen of an operation: the operation template's fields, filled by hand or by scanning; Next
    /// creates the working document and goes on to the operation's next screen.
    /// </summary>
    public partial class DynamicPropertiesViewModel
    {
        private readonly ResolverEngine resolver;
        private readonly ProductResolver productResolver;
        /// <summary>
        /// Matches any single ASCII control character, code points 0x00 through 0x1F, a range that
        /// includes tab, line feed and carriage return.
        /// </summary>
        private readonly Regex cleanScannedCodeRegex = new Regex(@"[\x00-\x1F]");
        /// <summary>
        /// The template's field tree. It is null until InitializeOperation reaches status Ok, and
        /// IsValid, Categories and IsNextButtonEnabled all read it through null checks.
        /// </summary>
        private RootObject InputsRootObject;
        private bool pickingInformationMissing;
        private Input _scanFieldTarget;
        /// <summary>
        /// The template field with key "document", if there is one. Next leaves it out of the
        /// document's properties and uses its value as the existing document or the new document
        /// number.
        /// </summary>
        private Input _documentNumberInput;
        /// <summary>
        /// The autocomplete field whose suggestions are showing; the SelectedOptionItem setter
        /// writes the picked option into it.
        /// </summary>
        private InputAutoCompleteViewModel _suggestionBindingContext;
        /// <summary>
        /// The app-link payload given to InScanMode, which LoadOperationData handles as if it had
        /// been scanned.
        /// </summary>
        private string payload;
        private Category currentCategory;
        private bool suggestionVisible;
        private IEnumerable<Option> suggestionItems;
        private bool orderInfoMode;
        private bool processingDeliveryNoteProducts;
        private string pickingInformation;
        private System.Drawing.Color pickingInformationFontColor = System.Drawing.Color.Black;
        private string screenName;

        public DynamicPropertiesViewModel(
            ILogger<DynamicPropertiesViewModel> logger,
            IScannerManager scannerManager,
            Func<SynchronizationEngine> syncEngineFactory,
            IGeolocator geolocator,
            ResolverEngine resolver,
            ProductResolver productResolver,
            CrossScanOperationContext context,
            IAppSettingsManager appSettings)
            : base(logger, scannerManager, syncEngineFactory, geolocator, context, appSettings)
        {
            this.resolver = resolver;
            this.productResolver = productResolver;
            NextCommand = new SimpleCommand(DoNextCommand);
            ScanCommand = new SimpleCommand(StartFieldScan);
            ScanImage = CachedImageSource.GetCachedImageSource(ImageConstants.ScanImage);
        }

        public event CategoryStatusChanged OnCategoryStatusChangedEventHandler;

        public ScanModes ScanMode { get; private set; }

        public string ScreenName
        {
            get => screenName;
            set => SetProperty(ref screenName, value);
        }

        /// <summary>
        /// Null before InitializeOperation. The CurrenCategoryIndex setter indexes into it without
        /// a check.
        /// </summary>
        public ObservableCollection<Category> Categories => InputsRootObject?.Categories;

        public Category CurrentCategory
        {
            get => currentCategory;
            set => SetProperty(ref currentCategory, value);
        }

        public int CurrenCategoryIndex
        {
            // Gives 0 when there are no categories and -1 when CurrentCategory is not in the list.
            get => Categories?.IndexOf(CurrentCategory) ?? 0;
            // Throws when Categories is null or the index is out of range.
            set => CurrentCategory = Categories[value];
        }

        /// <summary>
        /// True once a template is loaded, whether or not its fields are filled.
        /// </summary>
        public bool IsValid => InputsRootObject != null;

        /// <summary>
        /// Computed, so every change that can affect it raises its notification by hand.
        /// </summary>
        public bool IsNextButtonEnabled => InputsRootObject?.IsValid() ?? false;

        public bool ScanButtonEnabled => ScanButtonVisible;

        public bool PropertyScanButtonVisible => ScanButtonVisible;

        public ScrollView ScrollView { get; set; }

        public SimpleCommand NextCommand { get; }

        public SimpleCommand ScanCommand { get; }

        public ImageSource ScanImage { get; }

        public bool SuggestionVisible
        {
            get => suggestionVisible;
            set => SetProperty(ref suggestionVisible, value);
        }

        public IEnumerable<Option> SuggestionItems
        {
            get => suggestionItems;
            set => SetProperty(ref suggestionItems, value);
        }

        /// <summary>
        /// A fixed place for the suggestion list: x 5, y 60, 330 wide and 250 high.
        /// </summary>
        public Rectangle SuggestionBounds => new Rectangle(5, 60, 330, 250);

        public bool IsLoading { get; set; }

        public bool IsMoreDataToLoad { get; set; }

        public bool IsAutoCompleteControlLoadOnDemand { get; set; }

        public bool OrderInfoMode
        {
            get => orderInfoMode;
            set => SetProperty(ref orderInfoMode, value);
        }

        public bool ProcessingDeliveryNoteProducts
        {
            get => processingDeliveryNoteProducts;
            set => SetProperty(ref processingDeliveryNoteProducts, value);
        }

        public string PickingInformation
        {
            get => pickingInformation;
            set => SetProperty(ref pickingInformation, value);
        }

        public System.Drawing.Color PickingInformationFontColor
        {
            get => pickingInformationFontColor;
            set => SetProperty(ref pickingInformationFontColor, value);
        }

        /// <summary>
        /// The option picked in the suggestion list goes to the field being filled.
        /// </summary>
        public Option SelectedOptionItem
        {
            get => _suggestionBindingContext?.SelectedOptionItem;
            // A selection revalidates only that one field. The list is hidden in every case, even
            // when no autocomplete field has focus.
            set
            {
                if (_suggestionBindingContext != null)
                {
                    _suggestionBindingContext.SelectedOptionItem = value;
                    HandleUpdatedInput(new List<Input> { _suggestionBindingContext });
                }
                SuggestionVisible = false;
            }
        }

        /// <summary>
        /// Called before InitializeOperation: the mode chooses the template and the screen title,
        /// and the payload is kept for LoadOperationData. It returns this so the calls can be
        /// chained.
        /// </summary>
        public DynamicPropertiesViewModel InScanMode(ScanModes mode, string payload = null)
        {
            ScanMode = mode;
            ScreenName = ResourceHelper.GetModeFromResources(mode);
            this.payload = payload;
            return this;
        }

        /// <summary>
        /// Loads the mode's template and the master data its fields list.
        /// </summary>
        public DynamicPropertiesOperation.OperationStatus InitializeOperation()
        {
            // Operations are fetched, or created, for each realm and mode.
            var operation = DynamicPropertyOperationManager.GetOrCreate(OperationContext.Realm, ScanMode);
            // A template that was read without its data gets its master data loaded for the
            // device's active transport. Status is checked again afterwards, so a load that
            // completes the data lets the screen open.
            if (operation.Status == DynamicPropertiesOperation.OperationStatus.MissingTemplateData && operation.RootObject != null)
                DynamicPropertyOperationManager.LoadRootObjectData(operation, OperationContext, ScanMode, AppContext.CurrentDevice?.ActiveTransportId);
            // Any status other than Ok returns before InputsRootObject is set, which leaves the
            // screen invalid and Next disabled.
            if (operation.Status != DynamicPropertiesOperation.OperationStatus.Ok)
                return operation.Status;
            InputsRootObject = operation.RootObject;
            foreach (Input input in InputsRootObject.GetRenderableInputs())
            {
                input.PropertyValidStatusChanged += OnInputValidStatusChanged;
                // Entry fields are always set, even to a null default. Other fields are set only
                // when they have a default.
                if (input.DefaultValue != null || input is InputEntryViewModel)
                    input.SetValue(input.DefaultValue);
                // Validation runs with false here; HandleUpdatedInput runs it with true after a
                // field is updated.
                input.ApplyValidation(false);
            }
            _documentNumberInput = InputsRootObject.FindInputByKey("document");
            // Selects the first category; a template with no categories leaves CurrentCategory
            // null.
            CurrentCategory = Categories.FirstOrDefault();
            RaisePropertyChanged(nameof(IsNextButtonEnabled));
            return operation.Status;
        }

        public void BeginOperationTransaction()
        {
            OperationContext.BeginTransaction();
        }

        /// <summary>
        /// Static, so it can be called from other screens. The scan operation is reset and the
        /// operation type cleared before the navigation stack pops back to its root page.
        /// </summary>
        public static async Task CloseLabelTemplatePreparationScreen(IApplicationContext appContext, INavigationService navigationService)
        {
            appContext.ResetScanOperation();
            appContext.SetOperationType(OperationType.None);
            await navigationService.PopToRoot();
        }

        /// <summary>
        /// A payload handed over by an app link fills the fields as a scanned barcode would.
        /// </summary>
        public async void LoadOperationData()
        {
            // This is an async void method, so the caller cannot await it or catch its exceptions.
            // It does nothing when there is no payload.
            if (!string.IsNullOrEmpty(payload))
                await ProcessScannedCode(payload);
        }

        public void ResetOperationData()
        {
            // After this reset, setting SelectedOptionItem only hides the list.
            _scanFieldTarget = null;
            _suggestionBindingContext = null;
            SuggestionVisible = false;
        }

        public override void OnScanEvent(CodeScanCompletedEventArgs args)
        {
            Scanner_OnScanEvent(this, args);
        }

        public void FocusField(Input input)
        {
            // Every focused field becomes the scan target. Only autocomplete fields open the
            // suggestion list, filled with their own options.
            _scanFieldTarget = input;
            if (input is InputAutoCompleteViewModel autoComplete)
            {
                _suggestionBindingContext = autoComplete;
                SuggestionItems = autoComplete.Options;
                SuggestionVisible = true;
            }
        }

        public void UnfocusField()
        {
            SuggestionVisible = false;
        }

        public void StartFieldScan()
        {
            Scanner.StartScanning(ScannerMode.ContinuousMode);
        }

        public void DoLoadMoreCommand()
        {
            // Only clears the flag; no data is fetched here.
            IsMoreDataToLoad = false;
        }

        private Task<ScannerNotificationType> ProcessScannedCode(string scannedCode) => HandleScannedCode(scannedCode);

        private void OnInputValidStatusChanged(object sender, EventArgs e)
        {
            // Events that arrive while no template is loaded, or from senders that are not an
            // Input, are ignored.
            if (InputsRootObject == null || !(sender is Input input))
                return;
            int index = InputsRootObject.GetCategoryIndex(input);
            // The changed field's category reports its own IsValid as Complete. For example, a
            // field in the second category raises CategoryIndex 1.
            OnCategoryStatusChangedEventHandler?.Invoke(this, new CategoryStatusEventArgs { CategoryIndex = index, Complete = Categories[index].IsValid });
            RaisePropertyChanged(nameof(IsNextButtonEnabled));
        }

        private ScannerNotificationType HandleUpdatedInput(List<Input> inputs)
        {
            foreach (Input input in inputs)
                input.ApplyValidation(true);
            RaisePropertyChanged(nameof(IsNextButtonEnabled));
            // Every input is revalidated first. An empty list gives NotIdentified and any other
            // list gives Success.
            return inputs.Any() ? ScannerNotificationType.Success : ScannerNotificationType.NotIdentified;
        }

        /// <summary>
        /// Each barcode concept fills the field of the same key.
        /// </summary>
        private List<Input> PopulateScreenFromDynamicBarcode(Dictionary<string, string> concepts)
        {
            var inputs = new List<Input>();
            foreach (var concept in concepts)
            {
                // Concepts with no matching field, or whose field is disabled, are skipped. Every
                // key comes back null when no template is loaded.
                Input input = InputsRootObject?.FindInputByKey(concept.Key);
                if (input != null && input.Enabled)
                {
                    input.SetValue(concept.Value);
                    inputs.Add(input);
                }
            }
            // For example, concepts {document: "123", lot: "A1"} with only an enabled document
            // field fill and return that one field. When nothing matches, the result is null, not
            // an empty list.
            return inputs.Any() ? inputs : null;
        }

        /// <summary>
        /// The barcode's product quantities become the lines of a delivery note.
        /// </summary>
        private List<Input> PopulateScreenFromDynamicBarcodeQuantities(List<Dictionary<string, decimal>> quantities)
        {
            var documentQuantities = new List<RDocQuantity>();
            // The quantities from all dictionaries are flattened into one sequence, so a product
            // code that appears in two of them becomes two lines.
            foreach (var quantity in quantities.SelectMany(q => q))
            {
                // Only products that are not deleted and whose code equals the key count as known.
                var products = OperationContext.Realm.All<RProduct>().Where(p => p.ProductCode == quantity.Key && !p.IsDeleted).ToList();
                if (products.Any())
                    AddDocumentQuantity(documentQuantities, quantity.Value, products);
                else
                    AddUnknownDocumentQuantity(documentQuantities, quantity.Value);
            }
            // The note is created even when there is no document field; it is then numbered with a
            // null value.
            CreateDeliveryNote(_documentNumberInput, documentQuantities);
            // The document field is reported as the changed input even though this method does not
            // set it; with no document field, the result is null.
            return _documentNumberInput == null ? null : new List<Input> { _documentNumberInput };
        }

        /// <summary>
        /// A product's code fills the product fields.
        /// </summary>
        private List<Input> PopulateScreenFromItemCode(ResolverResult resolverResult)
        {
            // Every enabled autocomplete field for the product entity receives the same code.
            var inputs = InputsRootObject?.GetInputsOfType<InputAutoCompleteViewModel>()
                .Where(i => i.Enabled && i.PayloadEntityType.Type == PayloadEntityType.EntityType.Product).ToList<Input>();
            // Returns null when no template is loaded, there is no such field, or the code is
            // empty.
            if (inputs == null || !inputs.Any() || string.IsNullOrEmpty(resolverResult.ProductCode))
                return null;
            inputs.ForEach(i => i.SetValue(resolverResult.ProductCode));
            return inputs;
        }

        /// <summary>
        /// No customer barcode format is set up in this version: nothing is recognised.
        /// </summary>
        private DynamicBarcode ProcessCustomerDynamicBarcodes(string scannedCode) => null;

        /// <summary>
        /// Product selection: the scanned product is the operation's product.
        /// </summary>
        private async Task<ScannerNotificationType> ProcessForProductSelection(string scannedCode)
        {
            // Only the first item the resolver returns is used.
            RItem item = (await resolver.ResolveCode(scannedCode, ScanMode, AppContext.DeviceSettings.CodeSettings)).Items.FirstOrDefault();
            if (item == null)
                return ScannerNotificationType.NotIdentified;
            // The context keeps the item, its code and its barcode even when no product field then
            // takes the code.
            OperationContext.ProductSelectionItemCode = item;
            OperationContext.ProductSelectionCode = item.ProductCode;
            OperationContext.ProductSelectionGtin = item.ProductBarcode;
            var inputs = PopulateScreenFromItemCode(new ResolverResult(ItemType.Unknown) { ProductCode = item.ProductCode });
            return inputs == null ? ScannerNotificationType.NotIdentified : HandleUpdatedInput(inputs);
        }

        private void PopulateDocumentSelection(RDocument document)
        {
            if (_documentNumberInput == null)
                return;
            _documentNumberInput.SetValue(document.DocumentNumber);
            _documentNumberInput.ApplyValidation(true);
        }

        private void AddDocumentQuantity(List<RDocQuantity> documentQuantities, decimal quantity, List<RProduct> products)
        {
            // Only the first matching product's code is recorded.
            documentQuantities.Add(new RDocQuantity { ProductCode = products[0].ProductCode, OrderedQuantity = quantity });
        }

        private void AddUnknownDocumentQuantity(List<RDocQuantity> documentQuantities, decimal quantity)
        {
            // Keeps the quantity of a code that matches no product, under the literal code
            // "Unknown".
            documentQuantities.Add(new RDocQuantity { ProductCode = "Unknown", OrderedQuantity = quantity });
        }

        /// <summary>
        /// The delivery note the operation tracks, numbered by the document field.
        /// </summary>
        private void CreateDeliveryNote(Input documentInput, List<RDocQuantity> documentQuantities)
        {
            // No existing document is passed. The document field's value, as text, becomes the
            // number, and the type is DeliveryNote.
            RDocument deliveryNote = OperationContext.Realm.CreateNewDocument(null, documentInput?.PayloadValue?.ToString(), string.Empty,
                AppContext, ScanMode, DocumentTypes.DeliveryNote);
            foreach (RDocQuantity quantity in documentQuantities)
                deliveryNote.Quantities.Add(quantity);
            // DoNextCommand later adds this note to the working document's related documents.
            AppContext.WorkingDeliveryNote = deliveryNote;
        }

        private Input SerializeProductList(IEnumerable<PickingDefinition> products)
        {
            // The list is serialized, leaving out null properties, into the field keyed
            // GtinQuantities. When no such field exists, nothing is written and null is returned.
            Input input = InputsRootObject?.FindInputByKey("GtinQuantities");
            input?.SetValue(JsonConvert.SerializeObject(products, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
            return input;
        }

        /// <summary>
        /// Creates the working document from the fields, then opens the operation's next screen.
        /// </summary>
        private async void DoNextCommand()
        {
            // A missing or invalid template shows a warning and returns before the scanner is
            // stopped or any document is created.
            if (!(InputsRootObject?.IsValid() ?? false))
            {
                UIService.MessageBox(Resources.MessageBox_WarningTitle, Resources.TemplateError_InvalidFormat, Resources.Button_Close);
                return;
            }
            Scanner.StopScanning();
            // An RDocument value becomes the existing document and a string value becomes the new
            // number; any other value type supplies neither.
            RDocument document = OperationContext.Realm.CreateNewDocument(_documentNumberInput?.PayloadValue as RDocument,
                _documentNumberInput?.PayloadValue as string, string.Empty, AppContext, ScanMode);
            // Each other filled field goes into the document. A business entity is added to the
            // linked entities, labels and paragraphs are skipped, and everything else becomes a
            // property named by its key with the value's ToString.
            foreach (Input input in InputsRootObject.GetRenderableInputs().Where(i => i != _documentNumberInput && i.PayloadValue != null))
            {
                if (input.PayloadValue is RBusinessEntity businessEntity)
                    document.BusinessEntities.Add(businessEntity);
                else if (!(input is InputLabelViewModel || input is InputParagraphViewModel))
                    document.Properties.Add(new RProperty { Name = input.Key, Value = input.PayloadValue.ToString() });
            }
            // Links the delivery note built from a barcode's quantities, if there is one.
            if (AppContext.WorkingDeliveryNote != null)
                document.RelatedDocuments.Add(AppContext.WorkingDeliveryNote);
            AppContext.WorkingDocuments.Add(document);

            // One-click operations finalize at once. The other modes push their own screen:
            // Aggregate and PalletRework share the parent aggregation screen, and partial
            // disaggregation moves on to its scan mode.
            if (ScanMode.IsOneClickOperation())
                await FinalizeEvent(document, null, ScanMode);
            else if (ScanMode == ScanModes.PartialDisaggregation)
                await NavigationService.Push<PartialDisaggregationViewModel>(init: vm => vm.Initialize(ScreenName, ScanModes.PartialDisaggregationScan));
            else if (ScanMode == ScanModes.Aggregate || ScanMode == ScanModes.PalletRework)
                await NavigationService.Push<AggregateParentViewModel>(init: vm => vm.Initialize(ScreenName, ScanMode));
            else if (ScanMode.IsGenerateLabelOperation())
                await NavigationService.Push<LabelPrintViewModel>(init: vm => vm.Initialize(ScanMode));
            else
                await NavigationService.Push<ScanOperationViewModel>(init: vm => vm.Initialize(ScreenName, ScanMode));
        }
    }
}
