/*
 * Lets the user set a quantity for one unlabelled item and writes the result back to the counter
 * view model. Initialize, called by the preparation page after the push, loads the ordered
 * quantity from the item's code group and the quantity already in the current event for the
 * scanned code. It records that quantity as the start value and then adds one. The plus and minus
 * commands, and rescans of the same code, change Quantity, which UpdateQuantity clamps at zero.
 * Finish sends only the difference from the start value to the counter, or removes the code when
 * the quantity is zero. Cancel, after confirmation, removes a code that had a starting quantity.
 * Both then pop two modal pages. Dispose unregisters the listener and stops scanning, once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
using Evribex.Tracking.Logistic.GS1;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Properties;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class SelectQuantitiesViewModel : BasePageViewModel, IDisposable
    {
        private CodeCounterViewModel? codeCounterViewModel;
        private ImageSource? scanImage;
        private ImageSource? checkImage;
        private string? scannedCode;
        private Model.RItem? item;
        private string? productGtin;
        private string productOrderedQuantity;
        private bool productOrderedVisible;
        /// <summary>
        /// This comes from the matching code group and is 0 when there is none, which also hides
        /// the ordered-quantity line.
        /// </summary>
        private int orderedQuantities;
        /// <summary>
        /// Holds the quantity already recorded when the page opened, taken before the automatic +1;
        /// DoFinish sends Quantity minus this value.
        /// </summary>
        private int startQuantites;
        private string? productDescription;
        private int quantity;
        private readonly IDisposable registerScannerEvents;
        private readonly ResolverEngine resolver;
        /// <summary>
        /// Makes a second Dispose call return without touching the registration or the scanner
        /// again.
        /// </summary>
        private bool disposed;

        public SelectQuantitiesViewModel(IScannerManager scannerManager, ILogger<SelectQuantitiesViewModel> logger, ResolverEngine resolver) : base(logger)
        {
            ScannerManager = scannerManager;
            this.resolver = resolver;
            try
            {
                // This registration is held until Dispose.
                this.registerScannerEvents = this.Scanner.RegisterScanListener(Scanner_QuantityScan);

                this.ScanImage = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.ScanButton.png");
                this.CheckImage = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.CheckTick.png");
                // Scanning from this page is enabled only on camera devices.
                this.ScanCommand = new SimpleCommand(this.DoScanCommand, this.CanScanCommand);
                this.FinishCommand = new SimpleCommand(DoFinish);
                this.CancelCommand = new SimpleCommand(DoCancel);
                this.PlusOneCommand = new SimpleCommand(DoPlusOne);
                this.PlusFiveCommand = new SimpleCommand(DoPlusFive);
                this.PlusTenCommand = new SimpleCommand(DoPlusTen);
                this.MinusOneCommand = new SimpleCommand(DoMinusOne);
                this.MinusFiveCommand = new SimpleCommand(DoMinusFive);
                this.MinusTenCommand = new SimpleCommand(DoMinusTen);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SelectQuantitiesViewModel:constructor");
                throw;
            }
        }

        public CodeCounterViewModel? CodeCounterViewModel => codeCounterViewModel;

        public string? ProductGtin
        {
            get => productGtin;
            set => SetProperty(ref productGtin, value, nameof(ProductGtin));
        }

        public string ProductOrderedQuantity
        {
            get => productOrderedQuantity ?? string.Empty;
            set => SetProperty(ref productOrderedQuantity, value, nameof(ProductOrderedQuantity));
        }

        public string? ProductDescription
        {
            // Falls back to the text "Unknown" when no description has been set.
            get => productDescription ?? "Unknown";
            set => SetProperty(ref productDescription, value, nameof(ProductDescription));
        }

        public int Quantity
        {
            get => quantity;
            set => SetProperty(ref quantity, value, nameof(Quantity));
        }

        public bool ProductOrderedVisible
        {
            get => productOrderedVisible;
            set => SetProperty(ref productOrderedVisible, value, nameof(ProductOrderedVisible));
        }

        public ImageSource? ScanImage
        {
            get => scanImage;
            set => SetProperty(ref scanImage, value, nameof(ScanImage));
        }

        public ImageSource? CheckImage
        {
            get => checkImage;
            set => SetProperty(ref checkImage, value, nameof(CheckImage));
        }

        public SimpleCommand FinishCommand { get; set; }
        public SimpleCommand CancelCommand { get; set; }
        public SimpleCommand ScanCommand { get; private set; }
        public SimpleCommand PlusOneCommand { get; private set; }
        public SimpleCommand PlusFiveCommand { get; private set; }
        public SimpleCommand PlusTenCommand { get; private set; }
        public SimpleCommand MinusOneCommand { get; private set; }
        public SimpleCommand MinusFiveCommand { get; private set; }
        public SimpleCommand MinusTenCommand { get; private set; }

        private IScanner Scanner => ScannerManager.CurrentScanner;
        private IScannerManager ScannerManager { get; }

        /// <summary>
        /// The counter view model and the item come from the preparation page; code is the trimmed
        /// scanned code.
        /// </summary>
        public void Initialize(CodeCounterViewModel counterViewModel, Model.RItem? iInfo, string? code)
        {
            try
            {
                this.codeCounterViewModel = counterViewModel;
                this.item = iInfo;
                // The item's own code takes precedence, so later reads are compared against
                // ItemCode whenever an item is present.
                this.scannedCode = item?.ItemCode ?? code;

                ProductGtin = item?.ProductBarcode;
                ProductDescription = item?.ProductCode ?? "Unknown";

                // The code group is looked up by item and product barcode; orderedQuantities is
                // its ordered count, or 0 without a group.
                var codeGroup = codeCounterViewModel.FindExistingCodeGroup(item, item.ProductBarcode);
                orderedQuantities = codeGroup?.OrderedQuantities ?? 0;
                ProductOrderedVisible = orderedQuantities != 0;

                // Sums the quantities of the current event's entries whose ItemCode equals
                // scannedCode, ignoring case, and gives 0 without an event or items. For example,
                // entries of 3 and 2 give 5.
                Quantity = codeCounterViewModel.CurrentEvent?.Items?.Where(i => i.ItemCode.Equals(scannedCode, StringComparison.OrdinalIgnoreCase))?.Sum(i => i.Quantity) ?? 0;

                // The start value is saved before the +1 below. Opening with 5 already counted
                // therefore shows 6, and finishing without changes sends a change of +1.
                startQuantites = Quantity; 

                ProductOrderedQuantity = $"{Resources.QuantitiesSelect_OrderedQuantity} {orderedQuantities}";

                // Opening the page counts the read that led here.
                UpdateQuantity(1);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SelectQuantitiesViewModel:Initialize");
                throw;
            }
        }

        public void DoScanCommand()
        {
            this.Scanner.StartScanning(ScannerMode.ContinousContinueDetecting);
        }

        public bool CanScanCommand()
        {
            return this.Scanner.IsCameraDevice;
        }

        private async void DoFinish()
        { 
            try
            {
                // A negative value can come only from setting Quantity or SetNewQuantity directly,
                // because UpdateQuantity clamps at zero.
                if (Quantity < 0)
                {
                    UIService.MessageBox(Resources.MessageBox_ErrorTitle,
                        Resources.SelectQuantity_WrongQuantityBody, Resources.Button_Close,
                        (int) TimeSpan.FromSeconds(3).TotalMilliseconds);
                    return;
                }
                if (this.CodeCounterViewModel != null)
                {
                    // For example, a start of 5 and a Quantity of 8 give a change of +3, and a
                    // start of 5 with a Quantity of 2 gives -3.
                    var quantityChange = Quantity - startQuantites;
                    // A quantity of zero removes the code from the counter, but only if it had a
                    // quantity when the page opened; otherwise nothing is sent.
                    if (Quantity == 0)
                    {
                        if (startQuantites > 0 && item != null)
                            await CodeCounterViewModel.UnDisplayCode(item, true);
                    }
                    else if (quantityChange != 0 && item != null)
                    {
                        // On any status other than Success the page stays open so the user can
                        // adjust the quantity.
                        if (await CodeCounterViewModel.DisplayCode(item, quantityChange) != DisplayStatus.Success)
                            return;
                    }
                } 
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SelectQuantitiesViewModel:DoFinish");
                throw;
            }
            // Reached after a successful update, when nothing changed, or when there is no
            // counter.
            CloseScreen();
        }

        private async void DoCancel()
        {
            try
            {
                // Declining leaves the counter and the page as they are.
                if (!await NavigationService.Confirm(Resources.MessageBox_WarningTitle,
                    Resources.SelectQuantity_CancelBody, Resources.Yes, Resources.No))
                    return;
                // A code that already had a quantity when the page opened is removed from the
                // counter entirely, not restored to its start value.
                if (startQuantites > 0 && item != null && CodeCounterViewModel != null)
                {
                    await CodeCounterViewModel.UnDisplayCode(item, true);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SelectQuantitiesViewModel:DoCancel");
                throw;
            }

            CloseScreen();
        }

        private void DoPlusOne()
        {
            UpdateQuantity(1);
        }

        private void DoPlusFive()
        {
            UpdateQuantity(5);
        }

        private void DoPlusTen()
        {
            UpdateQuantity(10);
        }

        private void DoMinusOne()
        {
            UpdateQuantity(-1);
        }

        private void DoMinusFive()
        {
            UpdateQuantity(-5);
        }

        private void DoMinusTen()
        {
            UpdateQuantity(-10);
        }

        /// <summary>
        /// Adds the signed step, so positive values increase the quantity, then clamps at zero.
        /// With Quantity at 3 and a step of -5, Quantity is first set to -2, which raises a change
        /// notification, and is then set to 0.
        /// </summary>
        public void UpdateQuantity(int quantityToReduce)
        {
            int newQuantity;
            Quantity += quantityToReduce;
            if ((newQuantity = Quantity) <= 0)
            {
                newQuantity = 0;
            }

            SetNewQuantity(newQuantity);
        }

        public void SetNewQuantity(int newQuantity)
        {
            Quantity = newQuantity;
        }

        /// <summary>
        /// Each non-error read is checked against the code this page is for, then handed to
        /// ScanCode, and scanning is stopped in finally.
        /// </summary>
        private async void Scanner_QuantityScan(CodeScanCompletedEventArgs a)
        {
            if (a.Status == CodeScanCompletedStatus.Error)
            {
                this.Scanner.StopScanning();
                return;
            }

            try
            {
                var trimmedCode = a.Code.RemoveSpecialCharacters();
                if (trimmedCode == null)
                {
                    // Caught below and only logged, with no message shown.
                    throw new Exception("trimmedCode is null!");
                }
                else if (!string.Equals(trimmedCode, scannedCode, StringComparison.OrdinalIgnoreCase)
                    && CodeCounterViewModel != null)
                {
                    // A different code is refused with a message that includes it, and this page's
                    // item and quantity stay unchanged.
                    await CodeCounterViewModel.DisplayMessage(Resources.MessageBox_ErrorTitle, string.Format(Resources.Scan_UnLabelledFinishFirstBody, trimmedCode), block: true);
                    return;
                }
                scannedCode = trimmedCode;

                await ScanCode(trimmedCode);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "SelectQuantitiesViewModel:Scanner_QuantityScan");
            }
            finally
            {
                this.Scanner.StopScanning();
            }
        }
        
        /// <summary>
        /// Resolves the read again and applies the same unlabelled and GTIN rules as the
        /// preparation page before adding one.
        /// </summary>
        private async Task ScanCode(string trimmedCode)
        {
            try
            {
                if (this.CodeCounterViewModel == null)
                {
                    return;
                }
                var savedItem = this.item;

                var resolvedItemCodeResult = await resolver.ResolveCode(trimmedCode, 
                    CodeCounterViewModel.Mode, AppContext.DeviceSettings.CodeSettings);
                
                item = resolvedItemCodeResult.Items.FirstOrDefault();
                
                if (item != null)
                {
                    // Unlike the preparation check, a missing type descriptor fails here, because
                    // the test is "!= true" rather than "== false".
                    if (AppContext.Realm.Find<Model.RItemTypeDescriptor>((long) item.ItemTypeId)?.IsUnlabelled != true 
                        || !NakedGtin.TryParse(item.ItemCode, ParseOptions.Default | ParseOptions.AllowMissingGS1Prefix, out _))
                    {
                        // The previous item is restored so that a refused read leaves the page's
                        // item unchanged.
                        item = savedItem;
                        await CodeCounterViewModel.DisplayMessage(Resources.MessageBox_ErrorTitle, Resources.Scan_LabelledNotAllowBody ?? "", block: true);
                        return;
                    }  
                }

                // A code that does not resolve keeps the previous item.
                if (item == null)
                {
                    item = savedItem;
                    await CodeCounterViewModel.DisplayMessage(Resources.MessageBox_ErrorTitle,
                        Resources.Scan_InvalidCodeBody + "\n" + trimmedCode, block: true);
                    return;
                }

                // Only a valid rescan of the same code reaches this point, and it adds one.
                UpdateQuantity(1);
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "SelectQuantitiesViewModel:ScanCode");
                this.UIService.MessageBox(Resources.MessageBox_ErrorTitle,
                    Resources.Scan_SaveErrorBody,
                    Resources.Button_Close,
                    (int) TimeSpan.FromSeconds(3).TotalMilliseconds);
            }
        }

        /// <summary>
        /// Pops twice, closing this page and the modal page beneath it, which in the shown flow is
        /// the preparation page that pushed it.
        /// </summary>
        private async void CloseScreen()
        {
            await NavigationService.Pop(TransitionType.ModalSlideDown);
            await NavigationService.Pop(TransitionType.ModalSlideDown);
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            registerScannerEvents.Dispose();
            // Also stops any scanning this page started.
            Scanner.StopScanning();

            ScanImage = null;
            CheckImage = null;

            disposed = true;
        }
    }
}
