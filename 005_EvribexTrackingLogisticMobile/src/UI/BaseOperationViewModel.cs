/*
 * Manages a scan operation from the view's lifetime to its finalization. While the view is shown,
 * OnScanEvent is subscribed to the current scanner. When an event is finalized, the code marks the
 * event and its related documents, runs disaggregation processing, builds a return event and
 * stamps locations. It then commits the operation transaction and records last stock movements per
 * item in a separate stock realm. Finally it persists changed symbology settings, signals sync,
 * resets the operation, reports back through AppLink, clears the context and returns to the root
 * page.
 */
using Evribex.Tracking.Logistic.Mobile.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Xamarin.Forms;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Realms;
using Evribex.Tracking.Logistic.Mobile.Views;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using System.Collections;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Microsoft.Extensions.Logging;
using Evribex.Tracking.Logistic.Mobile.Geolocation;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Properties;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public abstract partial class BaseOperationViewModel : BasePageViewModel, INotifiedOfViewAppearition, IDisposable
    {
        /// <summary>
        /// Handle from RegisterScanListener; disposing it detaches OnScanEvent, and it is replaced
        /// on each appearance.
        /// </summary>
        private IDisposable registeredEvent;

        protected IGeolocator Geolocator
        {
            get;
        }

        public readonly CrossScanOperationContext OperationContext;

        protected bool ScanButtonVisible
        {
            get
            {
                // The scan button shows on devices with a camera, or when the scanner type is
                // BulkCamera.
                return Scanner.HasCameraCapability() || Scanner.GetScannerType() == ScannerType.BulkCamera;
            }
        }

        protected IScannerManager ScannerManager {get; }

        protected Func<SynchronizationEngine> SyncEngineFactory { get; }

        private readonly IAppSettingsManager appSettings;

        /// <summary>
        /// Read through ScannerManager on every access, so it follows any scanner swap made by
        /// InitializeScanner.
        /// </summary>
        protected IScanner Scanner => ScannerManager.CurrentScanner;

        protected BaseOperationViewModel(ILogger logger, IScannerManager scannerManager, Func<SynchronizationEngine> syncEngineFactory, IGeolocator geolocator, CrossScanOperationContext crossScanOperationContext, IAppSettingsManager appSettings) : base(logger)
        {
            ScannerManager = scannerManager;
            SyncEngineFactory = syncEngineFactory;
            Geolocator = geolocator;
            OperationContext = crossScanOperationContext;
            this.appSettings = appSettings;
        }

        public virtual void OnAppearing()
        {
            // The earlier subscription is disposed first so that appearing again never leaves
            // OnScanEvent registered twice.
            registeredEvent?.Dispose();

            //Adding so event when the view appear again. OnDisappearing was deleted this event.
            registeredEvent = Scanner.RegisterScanListener(OnScanEvent);
        }

        public abstract void OnScanEvent(CodeScanCompletedEventArgs args);

        public virtual void OnDisappearing()
        {
            // The listener is kept only while a camera-based scanner is actively scanning; in
            // every other case it is dropped here and registered again by OnAppearing.
            if (!Scanner.IsCameraDevice || !Scanner.IsScanning)
            {
                registeredEvent?.Dispose();
            }
        }

        protected void Enable1DSymbologies(bool value)
        {
            // Scanner errors are logged and swallowed, so callers carry on with the symbology
            // state unchanged.
            try
            {
                Scanner.Set1DSymbolsEnabled(value);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "ScanOperationViewModel:Enable1DSymbologies");
            }
        }

        /// <summary>
        /// Steps run in a fixed order: document flags and disaggregation before the return event is
        /// generated, the transaction commit before stock bookkeeping, and the context clear only
        /// after AppLink feedback, which reads OperationContext.AppLinkCallback.
        /// </summary>
        public async Task FinalizeEvent(RDocument currentDocument, REvent currentEvent, ScanModes mode)
        {
            // Stays null when there is no current event, so both MaintainLastItemStockMovements
            // calls below return at once.
            REvent eventReturn = null;
            var itemInfo = string.Empty;
            if (currentEvent != null)
            {
                currentEvent.Finalized = true;
                UpdateDocumentFlags(currentDocument);
                // Disaggregation events go through partial processing in PartialDisaggregationScan
                // mode and through full processing in any other mode.
                if (currentEvent.EventType == "Disaggregation")
                {
                    if (mode == ScanModes.PartialDisaggregationScan)
                    {
                        OperationContext.Realm.ProcessPartialDisaggregation(currentEvent, AppContext);
                    }
                    else
                    {
                        OperationContext.Realm.ProcessDisaggregation(currentEvent);
                    }
                }
                // Generated after the flags and disaggregation changes, so the return event sees
                // their results.
                eventReturn = GenerateReturnEvent(currentDocument, mode);
                UpdateLocationOnEvents(currentDocument, eventReturn);

                itemInfo = $". # of items in the event: {currentEvent.Items.Count}";
            }

            // Committed even when currentEvent is null.
            OperationContext.CommitTransaction();

            // The return event is recorded first, then the current event; each call opens its own
            // stock-realm transaction.
            await MaintainLastItemStockMovements(eventReturn);
            await MaintainLastItemStockMovements(currentEvent);
            UpdateSymbologySetting();
            MessagingCenter.Send(this, "ActivateSyncAfterEvent");
            // The number is captured before ResetScanOperation and ClearContext run.
            var docNum = currentDocument.DocumentNumber;
            Logger.LogInformation("BasePageViewModel:FinalizeEvent Reseting the Scan Operation.");
            AppContext.ResetScanOperation();
            App.Current.Context.SetOperationType(OperationType.None);

            Logger.LogInformation("BasePageViewModel:FinalizeEvent ended for the scan operation '{Mode}'. DocumentNumber: {DocumentNumber} EventUID: {EventUid} {ItemInfo}.", mode,
                currentDocument?.DocumentNumber, currentEvent?.EventUid, itemInfo);

            // Failed feedback only shows a message box; navigation back to the root still happens.
            if (!await AppLink.SendApplicationFeedback(OperationContext.AppLinkCallback, mode, docNum, true))
            {
                UIService.MessageBox(Resources.MessageBox_ErrorTitle, Resources.AppToApp_CommunicationError, Resources.Button_Close, 5000);
            }

            OperationContext.ClearContext();
            await NavigationService.PopToRoot();
        }

        /// <summary>
        /// Only applies to FullyTracked tracking documents; related documents already marked
        /// Consumed are skipped.
        /// </summary>
        private void UpdateDocumentFlags(RDocument currentDocument)
        {
            foreach (var doc in currentDocument.RelatedDocuments)
            {
                if (!doc.Consumed && currentDocument.TrackingType == DocumentTrackingType2.FullyTracked)
                {
                    FinalizeTrackedQuantityDocument(doc, currentDocument, currentDocument.FullyTracked);
                }
            }
        }

        /// <summary>
        /// With fullyTracked true only the flag is set. Otherwise a missing DocumentUid is filled
        /// from the tracking document, so an empty UID becomes the tracking document's UID, and the
        /// flag is cleared.
        /// </summary>
        private void FinalizeTrackedQuantityDocument(RDocument trackedDocument, RDocument trackingDocument, bool fullyTracked)
        {
            if (fullyTracked)
            {
                trackedDocument.FullyTracked = true;
            }
            else
            {
                if (string.IsNullOrEmpty(trackedDocument.DocumentUid))
                {
                    trackedDocument.DocumentUid = trackingDocument.DocumentUid;
                }
                trackedDocument.FullyTracked = false;
            }
        }

        /// <summary>
        /// Only when the device settings require location. Every local event of the document and
        /// the return event get the same best fix, with a missing accuracy stored as 0.
        /// </summary>
        private void UpdateLocationOnEvents(RDocument document, REvent returnEvent)
        {
            if (AppContext.DeviceSettings.LocationRequired)
            {
                if (Geolocator.BestLocation != null)
                {
                    foreach (var ev in document.LocalEvents)
                    {
                        ev.Latitude = Geolocator.BestLocation.Lat;
                        ev.Longitude = Geolocator.BestLocation.Lon;
                        ev.Accuracy = Geolocator.BestLocation.Accuracy ?? 0;
                    }

                    if (returnEvent != null)
                    {
                        returnEvent.Latitude = Geolocator.BestLocation.Lat;
                        returnEvent.Longitude = Geolocator.BestLocation.Lon;
                        returnEvent.Accuracy = Geolocator.BestLocation.Accuracy ?? 0;
                    }
                }
                else
                {
                    Logger.LogWarning("ScanFinalizerNotificationObject:UpdateLocationOnEvents UpdateLocationOnEvents is not possible. Location is required but we don't have one !");
                }
            }
        }

        /// <summary>
        /// Each setting is handled only when the operation holds a value that differs from the
        /// application-wide one. ApplicationContext is updated whether or not AddOrUpdateSetting
        /// reports a change. SaveSettings runs once, and only if at least one call returned true.
        /// </summary>
        private void UpdateSymbologySetting()
        {
            var propertyChanged = false;
            if (OperationContext.Enable1DSymbology != null && OperationContext.Enable1DSymbology != ApplicationContext.Enable1DSymbology)
            {
                if (appSettings.AddOrUpdateSetting("Enable1DSymbology", OperationContext.Enable1DSymbology.Value.ToString()))
                {
                    propertyChanged = true;
                }

                ApplicationContext.Enable1DSymbology = OperationContext.Enable1DSymbology.Value;
            }
            if (OperationContext.ScanOperationScannerDecoder != null && OperationContext.ScanOperationScannerDecoder != ApplicationContext.ScanOperationScannerDecoder)
            {
                if (appSettings.AddOrUpdateSetting("ScanOperationScannerDecoder", OperationContext.ScanOperationScannerDecoder.Value.ToString()))
                {
                    propertyChanged = true;
                }
                ApplicationContext.ScanOperationScannerDecoder = OperationContext.ScanOperationScannerDecoder.Value;
            }

            if (propertyChanged)
            {
                appSettings.SaveSettings();
            }
        }

        private async Task MaintainLastItemStockMovements(REvent currentEvent)
        {
            // Skips null events, events without items, and event types that LastItemMovement
            // reports as having no stock impact or no type descriptor.
            if (currentEvent is null || currentEvent.Items is null ||
                !LastItemMovement.HasMovementImpact(OperationContext.Realm, AppContext.DeviceSettings.StockControl,
                    currentEvent.EventType, out var etd) ||
                etd is null)
            {
                return;
            }

            Logger.LogInformation("BaseOperationViewModel:MaintainLastItemStockMovements Adds/Removes items from the local stock. EventUid: {EventUid}, EventType: {EventType}", currentEvent.EventUid, currentEvent.EventType);

            // A separate stock realm from OperationContext.Realm; the instance and its write
            // transaction are disposed when the method ends.
            using var realmStock = await DependencyService.Resolve<RealmStockGate>().GetInstanceAsync();
            using var transaction = await realmStock.BeginWriteExAsync();

            IEnumerable<RItem> items;
            // Returns by delivery note book the items of the shipments linked to that note, not
            // the event's own items.
            if (currentEvent.EventType == "ReturnByDeliveryNote")
            {
                items = FindAssociatedItems(currentEvent);
            }
            else
            {
                items = currentEvent.Items.ToList();
            }

            foreach (var item in items)
            {
                // Looked up by ItemCode, the stock record's key.
                var lastMovement = realmStock.Find<RLastItemStockMovement>(item.ItemCode);
                if (lastMovement is not null)
                {
                    // The previous state is copied into the history before it is overwritten.
                    lastMovement.MovementHistory.Add(new RLastItemStockMovementHistory
                    {
                        Out = lastMovement.Out,
                        LastEventDate = lastMovement.LastEventDate,
                        LastUpdateDate = lastMovement.LastUpdateDate
                    });
                    // A negative delta marks an outgoing movement: -1 gives true, while 0 or +1
                    // gives false.
                    lastMovement.Out = etd.StockQuantitiesDelta is <0;
                    lastMovement.LastEventDate = currentEvent.EventDateTimeUtc;
                    lastMovement.LastUpdateDate = DateTimeOffset.UtcNow;
                    // The update flag is true, so the record with the same key is overwritten.
                    realmStock.Add(lastMovement, true);
                }
                else
                {
                    var newLastMovement = new RLastItemStockMovement
                    {
                        MiniSgtin = item.ItemCode,
                        Code = item.OriginalItemCode,
                        Out = etd.StockQuantitiesDelta is <0,
                        LastEventDate = currentEvent.EventDateTimeUtc,
                        LastUpdateDate = DateTimeOffset.UtcNow
                    };
                    realmStock.Add(newLastMovement, false);
                }
            }

            // After the scanned items are recorded, movements for item codes unscanned during the
            // operation are reverted.
            foreach (var itemCode in OperationContext.UnScanStockItemCodes)
            {
                LastItemMovement.UndoItemMovement(realmStock, itemCode);
            }

            transaction.Commit();
        }

        /// <summary>
        /// Finds the event document's related DeliveryNote, then collects items from Shipment
        /// events on that note. It adds items from Shipment, PostalConsignment or DirectSalesTrip
        /// events whose document lists the note among its related documents. With no delivery note
        /// the list is empty.
        /// </summary>
        private List<RItem> FindAssociatedItems(REvent currentEvent)
        {
            var items = new List<RItem>();
            var delivery = currentEvent.Document?.RelatedDocuments.FirstOrDefault(d => d.DocumentType == "DeliveryNote");
            if (delivery is not null)
            {
                var shipment = OperationContext.Realm.All<REvent>()
                    .Where(e => e.EventType == "Shipment")
                    .Filter("Document.DocumentUid == $0", delivery.DocumentUid)
                    .ToList()
                    .SelectMany(e => e.Items);
                items.AddRange(shipment);
                var events = OperationContext.Realm.All<REvent>()
                    .Where(e => e.EventType == "Shipment" || e.EventType == "PostalConsignment" ||
                                e.EventType == "DirectSalesTrip")
                    .Filter("SUBQUERY(Document.RelatedDocuments, $document, $document.DocumentUid == $0).@count > 0", delivery.DocumentUid)
                    .ToList();

                if (events.Any())
                {
                    // Union drops items present in both sets, using their default equality.
                    items = items.Union(events.SelectMany(e => e.Items)).ToList();
                }
            }

            return items;
        }
        /// <summary>
        /// Does nothing here; derived view models override it.
        /// </summary>
        public virtual void Dispose()
        {
           
        }
    }
}
