/*
 * Resolves a scanned code for an unlabelled product and, when the item passes the checks, opens
 * the quantity page for it. The scanner listener is registered in the constructor and removed by
 * Dispose. Initialize must supply the counter view model before a read arrives, because the
 * handler needs its Mode to resolve the code and uses it to show messages. On each read the
 * handler stops scanning, strips special characters and resolves the code. It then validates the
 * first resolved item in CanExecute and pushes SelectQuantitiesViewModel with the counter, item
 * and trimmed code.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
using Evribex.Tracking.Logistic.GS1;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Properties;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class SelectQuantitiesPreparationViewModel : BasePageViewModel, IDisposable
    {
        private CodeCounterViewModel? codeCounterViewModel;
        private ImageSource? scanImage;
        private readonly IApplicationContext _appContext;
        private readonly IDisposable registration;
        private readonly ResolverEngine resolver;
        /// <summary>
        /// 0 while idle and 1 while a read is being handled; it is changed only through Interlocked
        /// so that scanner callbacks on other threads see one consistent value.
        /// </summary>
        private int handlingScan;

        public SelectQuantitiesPreparationViewModel(IScannerManager scannerManager, ILogger<SelectQuantitiesPreparationViewModel> logger, ResolverEngine resolver) : base(logger)
        {
            try
            {
                this.resolver = resolver;
                ScannerManager = scannerManager;

                // The listener attaches to the scanner that is current at construction, while
                // Start/StopScanning later go to whatever ScannerManager.CurrentScanner is at call
                // time.
                this.registration = this.Scanner.RegisterScanListener(Scanner_CodeScan);

                this.ScanImage = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.ScanButton.png");
                this.CancelCommand = new SimpleCommand(DoCancel);
                // The Scan command is enabled only while ScanButtonVisible is true.
                this.ScanCommand = new SimpleCommand(DoScan, () => ScanButtonVisible);
                // CanExecute reads the subscription ProductScope through this captured context,
                // while its other checks read AppContext directly.
                _appContext = AppContext;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SelectQuantitiesPreparationViewModel:constructor");
                throw;
            }
        }

        public void Initialize(CodeCounterViewModel counterViewModel)
        {
            codeCounterViewModel = counterViewModel;
        }

        public SimpleCommand CancelCommand { get; set; }
        public SimpleCommand ScanCommand { get; set; }

        public ImageSource ScanImage
        {
            get => scanImage;
            set => SetProperty(ref scanImage, value, nameof(ScanImage));
        }

        private IScanner Scanner => ScannerManager.CurrentScanner;
        private IScannerManager ScannerManager { get; }

        public void Dispose()
        {
            registration.Dispose();
        }

        /// <summary>
        /// This is an async void scanner callback, so no exception can reach the caller; every
        /// failure is caught here and shown as an auto-closing error box.
        /// </summary>
        public async void Scanner_CodeScan(CodeScanCompletedEventArgs a)
        {
            // If a read is already being handled, CompareExchange returns 1 and this read is
            // dropped; otherwise the flag is set to 1 atomically.
            if (Interlocked.CompareExchange(ref handlingScan, 1, 0) != 0)
            {
                return;
            }
            try
            {
                // Scanning stops before the code is resolved, and a read arriving while one is
                // being handled is ignored, so it cannot push a second page.
                await Task.Run(() => { this.Scanner.StopScanning(); });
                Logger.LogDebug($"SelectQuantitiesPreparationViewModel:Scanner_CodeScan" +
                                $"Activity {Xamarin.Forms.BindableObject.BindingContextProperty.GetHashCode()}: Scanned (unlabelled) code \"{a.Code}\" of type \"{a.TypeData}\", Ok.");
                // A read with Error status only stops scanning and releases the flag.
                if (a.Status != CodeScanCompletedStatus.Error)
                {
                    // The quantity page is later given this same trimmed code, and it compares
                    // further reads against it.
                    var trimmedCode = a.Code.RemoveSpecialCharacters();
                    if (trimmedCode == null || codeCounterViewModel == null)
                    {
                        // A null counter takes this same path, so the exception is caught below
                        // and reported with the generic error box.
                        throw new ArgumentNullException(nameof(trimmedCode));
                    }

                    var resolvedItemCodeResult = await resolver.ResolveCode(trimmedCode, codeCounterViewModel.Mode,
                        AppContext.DeviceSettings.CodeSettings);

                    // Only the first resolved item is considered; an empty result gives null,
                    // which CanExecute reports as an invalid code.
                    var itemInfo = resolvedItemCodeResult.Items.FirstOrDefault();

                    var canExecute = await CanExecute(itemInfo);
                    if (!canExecute)
                    {
                        return;
                    }

                    // Because this await runs before the finally block, the flag stays set until
                    // the push completes, which blocks a second page.
                    await this.NavigationService.Push<SelectQuantitiesViewModel>(TransitionType.ModalSlideDown,
                        vm => { vm.Initialize(codeCounterViewModel, itemInfo, trimmedCode); });
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SelectQuantitiesPreparationViewModel:Scanner_CodeScan");
                this.UIService.MessageBox(Resources.MessageBox_ErrorTitle,
                    Resources.Scan_SaveErrorBody,
                    Resources.Button_Close,
                    (int) TimeSpan.FromSeconds(3).TotalMilliseconds);
            }
            finally
            {
                // Runs on every path, including the early return after a refused item and after
                // exceptions.
                Interlocked.Exchange(ref handlingScan, 0);
            }
        }

        /// <summary>
        /// Checks run in order, and the first failing one shows its message. In that case the
        /// method returns whatever DisplayMessage returns, so the caller opens the quantity page
        /// only if that result is true.
        /// </summary>
        private async Task<bool> CanExecute(Model.RItem? item)
        {
            if (codeCounterViewModel == null)
            {
                Logger.LogError("SelectQuantityPreparationViewModel.CanExecute: Property codeCounterViewModel is null!");
                this.UIService.MessageBox(Resources.MessageBox_ErrorTitle,
                    Resources.Scan_ErrorBody,
                    Resources.Button_Close,
                    (int) TimeSpan.FromSeconds(3).TotalMilliseconds);
                return false;
            }
            if (item == null)
            {
                return await codeCounterViewModel.DisplayMessage(Resources.MessageBox_ErrorTitle, Resources.Scan_InvalidCodeBody, block: true);
            }
            else if (AppContext.Realm.Find<Model.RItemTypeDescriptor>((long) item.ItemTypeId)?.IsUnlabelled == false)
            {
                // An item is refused here only when its type descriptor exists and says labelled;
                // a missing descriptor yields null rather than false and passes on to the next
                // check.
                return await codeCounterViewModel.DisplayMessage(Resources.MessageBox_ErrorTitle, Resources.Scan_LabelledNotAllowBody, block: true);
            }
            else if (!NakedGtin.TryParse(item.ItemCode, ParseOptions.Default | ParseOptions.AllowMissingGS1Prefix, out _))
            {
                // The item code must parse as a GTIN, with the GS1 prefix allowed to be missing.
                return await codeCounterViewModel.DisplayMessage(Resources.MessageBox_ErrorTitle, Resources.Scan_InvalidCodeBody, block: true);
            }
            else if (!item.IsProductInSubscription(_appContext.DeviceSettings.CodeSettings.ProductScope, AppContext.Realm))
            {
                // The message adds the item's display code on a new line.
                return await codeCounterViewModel.DisplayMessage(Resources.MessageBox_ErrorTitle, Resources.Scan_CodeNotInSubscriptionBody + "\n" + item.DisplayItemCode, block: true);
            }

            return true;
        }

        private async void DoCancel()
        {
            // Cancel closes this modal page with the same transition that is used to open pages.
            await NavigationService.Pop(TransitionType.ModalSlideDown);
        }

        private void DoScan()
        {
            try
            {
                Logger.LogDebug($"SelectQuantitiesPreparationViewModel:DoScan" +
                                $"Activity {Xamarin.Forms.BindableObject.BindingContextProperty.GetHashCode()}: DoScan (Unlabelled) operation invoked.");
                // Scanning runs in continuous mode, and reads arrive through Scanner_CodeScan.
                this.Scanner.StartScanning(ScannerMode.ContinousContinueDetecting);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "SelectQuantitiesPreparationViewModel:DoScan");
                this.UIService.MessageBox(Resources.MessageBox_ErrorTitle,
                    Resources.ScanOperation_DeviceErrorDescription,
                    Resources.Button_Close,
                    (int) TimeSpan.FromSeconds(3).TotalMilliseconds);
            }
        }

        /// <summary>
        /// This is evaluated on every read, so it follows changes to the current scanner.
        /// </summary>
        protected bool ScanButtonVisible => Scanner.HasCameraCapability() || Scanner.GetScannerType() == ScannerType.Bluetooth;
    }
}
