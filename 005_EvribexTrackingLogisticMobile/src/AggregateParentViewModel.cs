/*
 * Runs the first step of an aggregation. The user scans a container, and the code must resolve to
 * exactly one labelled item. Next then makes that item the parent of the working document's first
 * event and opens the scan operation screen. State passes from OnScanEvent through ProcessItemCode
 * into parentScannedItem and ContainerItem, and ContainerItem drives NextButtonVisible. Initialize
 * must be called first, because Mode is used for resolving codes and for the next screen.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Geolocation;
using Evribex.Tracking.Logistic.Mobile.Images;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile;

/// <summary>
/// The first screen of an aggregation: the container (SSCC) the scanned items go into, then the scan operation.
/// </summary>
public class AggregateParentViewModel : BaseOperationViewModel
{
    private readonly ResolverEngine resolver;
    private string screenName;
    private string containerItem;
    /// <summary>
    /// Only ProcessItemCode sets this field. It is null after a failed scan, and DoNextCommand then
    /// refuses to continue.
    /// </summary>
    private RItem parentScannedItem;

    public AggregateParentViewModel(
        ILogger<AggregateParentViewModel> logger,
        IScannerManager scannerManager,
        Func<SynchronizationEngine> syncEngineFactory,
        IGeolocator geolocator,
        ResolverEngine resolver,
        CrossScanOperationContext context,
        IAppSettingsManager appSettings)
        : base(logger, scannerManager, syncEngineFactory, geolocator, context, appSettings)
    {
        this.resolver = resolver;
        ScanCommand = new SimpleCommand(DoScanCommand);
        NextCommand = new SimpleCommand(DoNextCommand);
        CheckImage = CachedImageSource.GetCachedImageSource(ImageConstants.CheckImage);
    }

    private ScanModes Mode { get; set; }

    public string ScreenName
    {
        get => screenName;
        set => SetProperty(ref screenName, value);
    }

    public string ContainerItem
    {
        get => containerItem;
        set
        {
            // SetProperty returns true only when the value really changes, so the button's
            // visibility is re-raised only then.
            if (SetProperty(ref containerItem, value))
                RaisePropertyChanged(nameof(NextButtonVisible));
        }
    }

    public bool NextButtonVisible => !string.IsNullOrEmpty(ContainerItem);

    public SimpleCommand ScanCommand { get; }

    public SimpleCommand NextCommand { get; }

    public Xamarin.Forms.ImageSource CheckImage { get; }

    public void Initialize(string screenName, ScanModes mode)
    {
        Mode = mode;
        ScreenName = screenName;
    }

    public void DoScanCommand()
    {
        // The scanner starts in continuous mode, but OnScanEvent stops it after the first read
        // whatever the outcome.
        Scanner.StartScanning(ScannerMode.ContinuousMode);
    }

    public override async void OnScanEvent(CodeScanCompletedEventArgs eventArgs)
    {
        try
        {
            // Failed is an alias of Failure, so any failure status is ignored, as is an empty
            // code. The finally block still stops the scanner after this return.
            if (eventArgs == null || eventArgs.Status == CodeScanCompletedStatus.Failed || string.IsNullOrEmpty(eventArgs.Code))
                return;
            // ScannerNotification chooses between a beep and no sound, and DoubleScanNotfication
            // is passed as the haptic flag.
            Scanner.Notify(await ProcessItemCode(eventArgs.Code), ApplicationContext.ScannerNotification, ApplicationContext.DoubleScanNotfication);
        }
        catch (Exception ex)
        {
            // Any exception from resolving is logged and then reported to the user together with
            // the scanned code.
            Logger.LogError(ex, "AggregateParentViewModel:OnScanEvent");
            UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.Scan_InvalidCodeBody + "\n" + eventArgs?.Code, Resources.Button_Close, 3000);
        }
        finally
        {
            Scanner.StopScanning();
        }
    }

    /// <summary>
    /// The container must be one labelled item.
    /// </summary>
    private async Task<ScannerNotificationType> ProcessItemCode(string code)
    {
        var items = (await resolver.ResolveCode(code, Mode, AppContext.DeviceSettings.CodeSettings)).Items.ToList();
        // Zero matches and several matches both count as invalid; for example, a code that
        // resolves to two items leaves item null and shows the invalid-code message.
        RItem item = items.Count == 1 ? items[0] : null;
        if (item == null)
        {
            UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.Scan_InvalidCodeBody + "\n" + code, Resources.Button_Close);
        }
        else if (OperationContext.Realm.Find<RItemTypeDescriptor>(item.ItemTypeId)?.IsUnlabelled ?? false)
        {
            // An item whose type is unlabelled cannot be a container, so the item is dropped and
            // the scan reports Fail.
            UIService.MessageBox(Resources.MessageBox_ErrorTitle,
                string.Format(Resources.AggregationParent_UnlabelledProductBody, ResourceHelper.GetModeFromResources(Mode)), Resources.Button_Close);
            item = null;
        }
        // Every scan replaces the previous container, so a failed scan clears it and hides the
        // Next button.
        parentScannedItem = item;
        ContainerItem = item?.DisplayItemCode;
        return item == null ? ScannerNotificationType.Fail : ScannerNotificationType.Success;
    }

    /// <summary>
    /// The container becomes the parent item of the operation's event, then the items are scanned.
    /// </summary>
    private async void DoNextCommand()
    {
        if (parentScannedItem == null)
        {
            UIService.MessageBox(Resources.AggregateParent_Container, Resources.AggregateParent_ContainerBody, Resources.Button_Close, 3000);
            return;
        }
        RDocument document = AppContext.WorkingDocument;
        // The container goes into the first local event of the working document; an event is
        // created and added to the realm when there is none yet.
        REvent currentEvent = document.LocalEvents.FirstOrDefault();
        if (currentEvent == null)
        {
            currentEvent = new REvent
            {
                EventType = Helper.GetEventType(Mode),
                EventUid = KeyExtensions.NewTlPrefixedKey(AppContext.TrackingLocation.Id),
                EventDateTimeUtc = DateTimeOffset.UtcNow.RemoveMicroseconds(),
                Document = document,
                DeviceId = AppContext.CurrentDevice.Id,
            };
            OperationContext.Realm.Add(currentEvent, false);
        }
        // The container counts as one scanned unit and is marked as also being a parent.
        parentScannedItem.IsAlsoParent = true;
        parentScannedItem.Quantity = 1;
        parentScannedItem.ScannedQuantity = 1;
        // Matching on ItemCode keeps a repeated Next from adding the container twice.
        if (!currentEvent.Items.Any(i => i.ItemCode == parentScannedItem.ItemCode))
            currentEvent.Items.Add(parentScannedItem);
        // The scan operation receives the same screen name and mode.
        await NavigationService.Push<ScanOperationViewModel>(TransitionType.Root, vm => vm.Initialize(ScreenName, Mode));
    }
}
