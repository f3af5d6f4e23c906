/*
 * Runs the scanning screen of an operation. Initialize must be called first: it picks the working
 * document's open event and builds the CodeCounter that every scan, delete and finish then goes
 * through. A scan arrives through OnScanEvent, either from the scanner or from the manual-entry
 * prompt, and goes to ProcessCode. ProcessCode resolves the code and adds or removes the items,
 * then returns the notification the scanner plays. Finish stops the scanner and finalizes the
 * current event. Cancel, once confirmed, rolls back the operation's transaction, clears the
 * contexts and returns to the root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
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
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile;

/// <summary>
/// The scanning screen of an operation: each scanned code is resolved and counted on the working document's event;
/// Finish finalizes the event, Cancel rolls the operation back.
/// </summary>
public class ScanOperationViewModel : BaseOperationViewModel
{
    private readonly ResolverEngine resolver;
    private string screenName;
    /// <summary>
    /// Starts true, so scans add items until the user switches them to removal.
    /// </summary>
    private bool scanToAdd = true;
    /// <summary>
    /// Set by the first DoScan, so OnAppearing opens the camera only once even when the page shows
    /// again.
    /// </summary>
    private bool scanStarted;

    public ScanOperationViewModel(
        ILogger<ScanOperationViewModel> logger,
        IScannerManager scannerManager,
        Func<SynchronizationEngine> syncEngineFactory,
        IGeolocator geolocator,
        ResolverEngine resolver,
        CrossScanOperationContext context,
        IAppSettingsManager appSettings)
        : base(logger, scannerManager, syncEngineFactory, geolocator, context, appSettings)
    {
        this.resolver = resolver;
        FinishCommand = new SimpleCommand(DoFinish);
        CancelCommand = new SimpleCommand(DoCancel);
        IntroduceCodeManuallyCommand = new SimpleCommand(DoIntroduceCodeManually);
        ScanCommand = new SimpleCommand(DoScan);
        ToolbarDeleteCommand = new Command<RItem>(DoDelete);
        KeyboardImage = CachedImageSource.GetCachedImageSource(ImageConstants.KeyboardImage);
        CloseImage = CachedImageSource.GetCachedImageSource(ImageConstants.CloseImage);
        CheckImage = CachedImageSource.GetCachedImageSource(ImageConstants.CheckImage);
        DeleteImage = CachedImageSource.GetCachedImageSource(ImageConstants.DeleteImage);
        ScanImage = CachedImageSource.GetCachedImageSource(ImageConstants.ScanImage);
    }

    public event EventHandler<RItem> OpenPopupMenuSelected;

    public event EventHandler<object> CloseContextMenuSelected;

    /// <summary>
    /// Exposes the base logger to other code in this assembly.
    /// </summary>
    internal new ILogger Logger => base.Logger;

    public ScanModes Mode { get; private set; }

    public CodeCounterViewModel CodeCounter { get; private set; }

    public string ScreenName
    {
        get => screenName;
        set => SetProperty(ref screenName, value);
    }

    /// <summary>
    /// Null when there is no working document.
    /// </summary>
    public string CurrentDocumentNumber => AppContext.WorkingDocument?.DocumentNumber;

    public string ScanOperationHelp => ResourceHelper.GetModeFromResources(Mode);

    /// <summary>
    /// On, a scanned code is added; off, it is taken out of the operation.
    /// </summary>
    public bool ScanToAdd
    {
        get => scanToAdd;
        set => SetProperty(ref scanToAdd, value);
    }

    /// <summary>
    /// Always true, so manual entry is offered on every device.
    /// </summary>
    public bool IsManualCodeInputVisible => true;

    public ICommand FinishCommand { get; }

    public ICommand CancelCommand { get; }

    public ICommand IntroduceCodeManuallyCommand { get; }

    public ICommand ToolbarDeleteCommand { get; }

    /// <summary>
    /// A scanner that reads through a screen of its own (the camera) is started by the scan button.
    /// </summary>
    public ICommand ScanCommand { get; }

    public bool IsScanButtonVisible => ScanButtonVisible;

    public ImageSource ScanImage { get; }

    public ImageSource KeyboardImage { get; }

    public ImageSource CloseImage { get; }

    public ImageSource CheckImage { get; }

    public ImageSource DeleteImage { get; }

    /// <summary>
    /// Until this runs, CodeCounter is null and Mode holds its default value.
    /// </summary>
    public void Initialize(string screenName, ScanModes mode)
    {
        ScreenName = screenName;
        Mode = mode;
        RDocument document = AppContext.WorkingDocument;
        // The counter resumes from the first local event still in progress or synchronizing; with
        // no such event, or no document, it starts from an empty list.
        var trackedItems = document?.LocalEvents.ToList()
            .FirstOrDefault(e => e.SyncState == SyncState.InProgress || e.SyncState == SyncState.Synchronizing)?.Items.ToList() ?? new List<RItem>();
        // A document with ordered quantities counts against them; otherwise the codes are only counted.
        CodeCounter = document?.Quantities.Any() ?? false
            ? new CodeCounterViewModel(document, mode, trackedItems, document.Quantities, this, ScannerManager)
            : new CodeCounterViewModel(document, mode, trackedItems, (List<RItem>)null, this, ScannerManager);
        // CodeCounter, Mode and the properties derived from them have private setters that raise
        // nothing, so the bindings are told here.
        RaisePropertyChanged(nameof(CodeCounter));
        RaisePropertyChanged(nameof(CurrentDocumentNumber));
        RaisePropertyChanged(nameof(ScanOperationHelp));
    }

    /// <summary>
    /// A camera opens when the screen first shows, as the scan of the operation begins.
    /// </summary>
    public override void OnAppearing()
    {
        base.OnAppearing();
        // Only camera scanners start on their own; other scanners are started from the scan
        // button.
        if (!scanStarted && Scanner.IsCameraDevice)
            DoScan();
    }

    private void DoScan()
    {
        scanStarted = true;
        Scanner.StartScanning(ScannerMode.ContinuousMode);
    }

    public override async void OnScanEvent(CodeScanCompletedEventArgs args)
    {
        try
        {
            // Failed scans, cancelled scans and empty codes are dropped with no notification.
            if (args == null || args.Status != CodeScanCompletedStatus.Success || string.IsNullOrEmpty(args.Code))
                return;
            ScannerNotificationType notification = await ProcessCode(args.Code.RemoveSpecialCharacters());
            // The notification from ProcessCode picks the sound or feedback: success, warning,
            // fail or not identified.
            Scanner.Notify(notification, ApplicationContext.ScannerNotification, ApplicationContext.DoubleScanNotfication);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "ScanOperationViewModel:OnScanEvent");
            // args may be null here, hence args?.Code.
            UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.Scan_InvalidCodeBody + "\n" + args?.Code, Resources.Button_Close, 3000);
        }
    }

    /// <summary>
    /// Resolves the code and counts (or, with ScanToAdd off, takes out) each item it stands for; an unlabelled
    /// product goes to the quantities screen.
    /// </summary>
    private async Task<ScannerNotificationType> ProcessCode(string code)
    {
        var items = (await resolver.ResolveCode(code, Mode, AppContext.DeviceSettings.CodeSettings)).Items.ToList();
        if (!items.Any())
        {
            UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.Scan_InvalidCodeBody + "\n" + code, Resources.Button_Close, 3000);
            return ScannerNotificationType.NotIdentified;
        }
        // Only the first item's type is looked up. When that type is unlabelled, no item is
        // counted here; the quantities screen takes over with the same CodeCounter.
        if (OperationContext.Realm.Find<RItemTypeDescriptor>(items[0].ItemTypeId)?.IsUnlabelled ?? false)
        {
            await NavigationService.Push<SelectQuantitiesPreparationViewModel>(init: vm => vm.Initialize(CodeCounter));
            return ScannerNotificationType.Success;
        }
        // Each status that is not Success overwrites the result, and a later Success never resets
        // it. With items returning Fail and then AlreadyScanned the result is Warning; in the
        // reverse order it is Fail.
        var result = ScannerNotificationType.Success;
        foreach (RItem item in items)
        {
            DisplayStatus status = ScanToAdd ? await CodeCounter.DisplayCode(item, 1) : await CodeCounter.UnDisplayCode(item);
            if (status == DisplayStatus.AlreadyScanned)
                result = ScannerNotificationType.Warning;
            else if (status != DisplayStatus.Success)
                result = ScannerNotificationType.Fail;
        }
        return result;
    }

    public void OpenContextMenu(RItem item) => OpenPopupMenuSelected?.Invoke(this, item);

    public void CloseContextMenu() => CloseContextMenuSelected?.Invoke(this, null);

    private async void DoFinish()
    {
        Scanner.StopScanning();
        // CurrentEvent is null when Initialize never ran.
        await FinalizeEvent(AppContext.WorkingDocument, CodeCounter?.CurrentEvent, Mode);
    }

    private async void DoCancel()
    {
        if (!await NavigationService.Confirm(Resources.MessageBox_ConfirmationTitle,
                string.Format(Resources.DynamicProperty_CancelConfirmationBody, ResourceHelper.GetModeFromResources(Mode)), Resources.Yes, Resources.No))
            return;
        Scanner.StopScanning();
        // The rollback comes before ClearContext, while the operation context still holds the
        // transaction.
        OperationContext.RollbackTransaction();
        OperationContext.ClearContext();
        AppContext.ResetScanOperation();
        AppContext.SetOperationType(OperationType.None);
        await NavigationService.PopToRoot();
    }

    private async void DoIntroduceCodeManually()
    {
        // A cancelled prompt gives no usable text and is skipped below.
        string code = await Xamarin.Forms.Application.Current.MainPage.DisplayPromptAsync(ScreenName, Resources.Scan_ManualCodeBody,
            Resources.Button_Confirm, Resources.Button_Close);
        // Typed codes go through OnScanEvent, so they follow the same path as scanned ones.
        if (!string.IsNullOrWhiteSpace(code))
            OnScanEvent(new CodeScanCompletedEventArgs { Code = code.Trim(), Status = CodeScanCompletedStatus.Success });
    }

    private async void DoDelete(RItem item)
    {
        if (item != null)
            await CodeCounter.UnDisplayCode(item, true);
        // The menu closes even when no item was given.
        CloseContextMenu();
    }
}
