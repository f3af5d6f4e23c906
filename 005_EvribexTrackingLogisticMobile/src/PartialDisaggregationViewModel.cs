/*
 * Backs a screen where the user scans one container code before partial disaggregation. A scan
 * event, or the Next command when no container is held yet, sends the code through
 * ProcessItemCode. That method calls ValidateCode, which accepts the code only if it resolves to
 * exactly one item that is not unlabelled, is SSCC when its type is known, and passes
 * IsLastParent. On success the item is kept in parentScannedItem, its display code in
 * ContainerItem, and its children's codes in AppContext.WorkingAggregationChildren. Next then
 * attaches the item to the working document's first local event, creating that event if none
 * exists, and opens ScanOperationViewModel as the new root.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Geolocation;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Microsoft.Extensions.Logging;
using IUserDialogs = Acr.UserDialogs.IUserDialogs;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Evribex.Tracking.Logistic.Mobile.UI;

namespace Evribex.Tracking.Logistic.Mobile;

public class PartialDisaggregationViewModel : BaseOperationViewModel
{

    /// <summary>
    /// Set only by Initialize and otherwise left at its default value; it drives code resolution,
    /// the mode name in the unlabelled message, the new event's type and the mode handed to the
    /// next screen.
    /// </summary>
    private ScanModes Mode { get; set; }

    private string screenName;
    private string containerItem;
    /// <summary>
    /// Holds the validated container between a scan and Next; it is reset to null whenever
    /// validation fails.
    /// </summary>
    private RItem? parentScannedItem;

    public string ScreenName
    {
        get
        {
            return screenName;
        }
        set
        {
            SetProperty(ref screenName, value);
        }
    }

    public string? ContainerItem
    {
        get { return this.containerItem; }
        set
        {
            // Both commands are re-evaluated on every change, and CanNextCommand uses that call to
            // announce NextButtonVisible, so the button follows whether a code is held.
            if (SetProperty(ref this.containerItem, value))
            {
                this.ScanCommand.RaiseCanExecuteChanged();
                this.NextCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public SimpleCommand ScanCommand { get; private set; }

    public SimpleCommand NextCommand { get; private set; }

    private Xamarin.Forms.ImageSource checkImage;
    public Xamarin.Forms.ImageSource CheckImage
    {
        get { return this.checkImage; }
        set { SetProperty(ref this.checkImage, value); }
    }

    private readonly ResolverEngine resolver;

    /// <summary>
    /// Null or an empty string hides the button.
    /// </summary>
    public bool NextButtonVisible { get { return !string.IsNullOrEmpty(ContainerItem); } }

    public PartialDisaggregationViewModel(
        Microsoft.Extensions.Logging.ILogger<PartialDisaggregationViewModel> logger,
        IScannerManager scannerManager,
        Func<SynchronizationEngine> syncEngineFactory,
        IGeolocator geolocator,
        ResolverEngine resolver,
        CrossScanOperationContext context,
        IAppSettingsManager appSettings)
        : base(logger, scannerManager, syncEngineFactory, geolocator, context, appSettings)
    {
        this.resolver = resolver;

        this.ScanCommand = new SimpleCommand(DoScanCommand, CanScanCommand);
        this.NextCommand = new SimpleCommand(DoNextCommand, CanNextCommand);
        
        this.CheckImage = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.CheckTick.png");
    }

    /// <summary>
    /// processes the item code, checks as per the rules
    /// </summary>
    /// <param name="itemCode"></param>
    private async Task<ScannerNotificationType> ProcessItemCode(string itemCode)
    {
        // A rejected code clears the container, the held item and the child set together, so Next
        // cannot pick up a container from an earlier scan.
        RItem? scannedItem = await ValidateCode(itemCode);
        if (scannedItem == null)
        {
            ContainerItem = null;
            parentScannedItem = null;
            AppContext.WorkingAggregationChildren?.Clear();
            return ScannerNotificationType.Fail;
        }
        
        // The screen shows DisplayItemCode, while child codes and the duplicate check in
        // DoNextCommand compare ItemCode.
        ContainerItem = scannedItem.DisplayItemCode;
        parentScannedItem = scannedItem;

        return ScannerNotificationType.Success;
    }

    /// <summary>
    /// validates the input code as per the workflow rules 
    /// </summary>
    /// <param name="code"></param>
    private async Task<RItem?> ValidateCode(string code)
    {
        if (code is null)
        {
            UIService.MessageBox(
                Resources.MessageBox_ErrorTitle,
                Resources.Scan_InvalidCodeBody,
                Resources.Button_Close);
            return null;
        }

        // The item list is consumed twice here and once more by First, so the enumerable is walked
        // more than once.
        IEnumerable<RItem> items = (await resolver.ResolveCode(code, Mode, AppContext.DeviceSettings.CodeSettings)).Items;
        // Zero matches and ambiguous matches are treated alike; for example, a code that resolves
        // to two items shows the invalid-code message with the code appended.
        if (!items.Any() || items.Count() > 1)
        {
            UIService.MessageBox(
                Resources.MessageBox_ErrorTitle,
                Resources.Scan_InvalidCodeBody + "\n" + code,
                Resources.Button_Close);
            return null;
        }

        RItem item = items.First();

        // check if the item type is unlabeled, if yes show error message
        RItemTypeDescriptor? itemType = OperationContext.Realm.Find<RItemTypeDescriptor>(item.ItemTypeId);

        // When the type descriptor is not found, both type checks below are skipped and only the
        // parent check applies.
        if (itemType != null && itemType.IsUnlabelled)
        {
            UIService.MessageBox(
                Resources.MessageBox_ErrorTitle,
                string.Format(Resources.AggregationParent_UnlabelledProductBody, ResourceHelper.GetModeFromResources(Mode)),
                Resources.Button_Close);
            return null;
        }

        // check if the item is SSCC type or not
        // sscc ->Serial Shipping Container Code
        if (itemType != null && !itemType.IsSSCC())
        {
            UIService.MessageBox(
                Resources.MessageBox_ErrorTitle,
                Resources.PartialDisaggregation_NotSscc,
                Resources.Button_Close);
            return null;
        }

        //check if the item is a top parent
        //a last parent is an item that do not have any aggregated children
        if (item != null && !item.IsLastParent())
        {
            UIService.MessageBox(
                Resources.MessageBox_ErrorTitle,
                Resources.PartialDisaggregation_ItemNotTopParent,
                Resources.Button_Close);
            return null;
        }

        // The child codes are kept as a sorted set, so duplicate codes collapse into one. The
        // working set is emptied when the container has no children.
        IList<RItem> aggregatedChildren = item.AggregatedChildren;
        if (aggregatedChildren.Any())
        {
            // Replaces any earlier set rather than merging into it.
            AppContext.WorkingAggregationChildren = new SortedSet<string>(
                aggregatedChildren.Select(c => { return c.ItemCode; }));
        }
        else
        {
            AppContext.WorkingAggregationChildren = new SortedSet<string>();
        }

        return item;
    }

    public void Initialize(string screenName, ScanModes mode)
    {
        this.Mode = mode;
        this.ScreenName = screenName;
    }
    /// <summary>
    /// Because this is async void, every failure is handled inside; the finally block stops the
    /// scanner and refreshes ScanCommand even when the event is ignored or processing throws.
    /// </summary>
    public override async void OnScanEvent(CodeScanCompletedEventArgs eventArgs)
    {
        Logger.LogDebug("PartialDisaggregationViewModel:OnScanEvent" + $"Activity {Xamarin.Forms.BindableObject.BindingContextProperty.GetHashCode()}: Scanned code \"{eventArgs.Code}\" of type \"{eventArgs.TypeData}\", Ok.");
        try
        {
            // Failed scans, missing arguments and empty codes produce no notification and no
            // message.
            if (eventArgs != null && eventArgs.Status != CodeScanCompletedStatus.Failed
                && !string.IsNullOrEmpty(eventArgs.Code))
            {
                var notification = await ProcessItemCode(eventArgs.Code);
                // Signals the Success or Fail result from ProcessItemCode through the scanner,
                // using the application's notification settings.
                this.Scanner.Notify(notification, ApplicationContext.ScannerNotification, ApplicationContext.DoubleScanNotfication);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "PartialDisaggregationViewModel:OnScanEvent");
            // The error box receives a 3000 timeout argument and appends the scanned code.
            UIService.MessageBox(
                        Resources.MessageBox_ErrorTitle,
                        Resources.Scan_InvalidCodeBody + "\n" + eventArgs.Code,
                        Resources.Button_Close,
                        3000);
        }
        finally
        {
            Logger.LogDebug("PartialDisaggregationViewModel:OnScanEvent " + "Scanner_CodeScan: Stop scanning...");
            this.Scanner.StopScanning();
            this.ScanCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// action performed when next button is clicked
    /// </summary>

    public async void DoNextCommand()
    {
        //check that whether the parent element was scanned or not
        if (string.IsNullOrEmpty(ContainerItem))
        {
            UIService.MessageBox(
                 Resources.AggregateParent_Container,
                 Resources.AggregateParent_ContainerBody,
                 Resources.Button_Close,
                 3000);
            return;
        }
        //remove special chars
        ContainerItem = ContainerItem.RemoveSpecialCharacters();

        // A working document is required because the container is recorded on one of its events.
        RDocument? currentDocument = AppContext.WorkingDocument;

        if (currentDocument is null)
        {
            this.Logger.LogError("PartialDisaggregationViewModel:DoNextCommand. currentDocument is null! Cannot perform the DoNextCommand.");
            UIService.MessageBox(
                            Resources.MessageBox_ErrorTitle,
                            Resources.Synchronization_SummaryErrorSavingAggregations,
                            Resources.Button_Close,
                            3000);
            return;
        }

        REvent? currentEvent;
        // create new event if event is doesn't exist
        if (!currentDocument.LocalEvents.Any())
        {
            currentEvent = new REvent
            {
                EventType = Helper.GetEventType(this.Mode),
                EventUid = KeyExtensions.NewTlPrefixedKey(AppContext.TrackingLocation.Id),
                EventDateTimeUtc = DateTimeOffset.UtcNow.RemoveMicroseconds(),
                Document = currentDocument,
                DeviceId = AppContext.CurrentDevice.Id,
            };

            this.OperationContext.Realm.Add<REvent>(currentEvent, false);
        }
        else
        {
            currentEvent = currentDocument.LocalEvents.First();
        }

        // Revalidation uses the cleaned ContainerItem; if it fails, the user has already seen the
        // validation message and navigation does not happen.
        if (parentScannedItem == null)
        {
            // recheck the parent element
            if (await ProcessItemCode(ContainerItem) != ScannerNotificationType.Success)
                return;
        }
        // The container is stored as a single unit that is not flagged as also being a parent,
        // with both quantities forced to 1.
        parentScannedItem.IsAlsoParent = false;

        parentScannedItem.Quantity = 1;
        parentScannedItem.ScannedQuantity = 1;
        // Add item to current event
        if (currentEvent.Items.FirstOrDefault(i => i.ItemCode == parentScannedItem.ItemCode) == null)
        {
            currentEvent.Items.Add(parentScannedItem);

        }

        // The container screen is replaced as root by the scanning screen, which receives the same
        // screen name and mode.
        await this.NavigationService.Push<ScanOperationViewModel>(TransitionType.Root, vm => { vm.Initialize(this.ScreenName, Mode); });
    }

    /// <summary>
    /// Always allows execution; its purpose is to raise the NextButtonVisible change, and any
    /// exception from that is logged and rethrown.
    /// </summary>
    public bool CanNextCommand()
    {
        try
        {
            RaiseCurrentPropertyChanged("NextButtonVisible");
            return true;
        }
        catch (Exception ex)
        {
            this.Logger.LogError(ex, "AggregationParentViewModel:CanNextCommand");
            throw;
        }
    }

    public void DoScanCommand()
    {
        // Scanning is continuous, but OnScanEvent stops the scanner after each event it receives.
        this.Scanner.StartScanning(ScannerMode.ContinuousMode);
    }

    private bool CanScanCommand()
    {
        // Scan availability follows the base class's ScanButtonVisible value.
        return this.ScanButtonVisible;
    }

    /// <summary>
    /// Runs base cleanup first, then stops the scanner and releases the tick image.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        this.Scanner.StopScanning();
        this.CheckImage = null;
    }
}
