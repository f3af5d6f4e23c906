/*
 * Runs the mobile app's synchronization: it refuses to start a second run while one is in
 * progress, shows a progress dialog, and checks the network. It then builds an ordered list of
 * step delegates and runs them, turning failures into a SynchronizationResult that is stored on
 * the application context. Each step is wrapped by SyncStep, which first awaits the step or steps
 * before it, so order comes from that chaining and not from the order in which the steps are
 * started. The only data steps are pushes of documents and tracking events from a legacy local
 * database, made when one is present on the device. After them come a step that records the sync
 * date and refreshes settings and authorization roles, and a final step that marks the run as
 * successful and checks the device clock against server time. Every step shares one
 * SynchronizationContext, which carries progress, summaries and the result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    /// <summary>
    /// Coordinates a synchronization run from the public GoSynchronize through step sequencing,
    /// legacy data push and result reporting. The SyncOnGoing flag and LastSynchronizationResults
    /// are shared through the application context.
    /// </summary>
    public class FirstSyncEngine
    {
        private readonly ILogger logger;
        private readonly IFacadeService facade;
        private readonly IDeviceInfo deviceInfo;
        [Obsolete]
        private readonly Func<LocalStorageManager> lsmFactory;
        /// <summary>
        /// Holds the shared SyncOnGoing guard, the last results, the Realm database, device
        /// settings and the authorization provider used by the steps.
        /// </summary>
        private readonly IApplicationContext appContext;

        [Obsolete]
        public FirstSyncEngine(ILogger<FirstSyncEngine> logger, IApplicationContext appContext, IFacadeService facade, IDeviceInfo deviceInfo , IStorageService storageService, IScreens screens, Func<LocalStorageManager> lsmFactory)
        {
            this.logger = logger;
            this.facade = facade;
            this.deviceInfo = deviceInfo;
            this.appContext = appContext;
            this.lsmFactory = lsmFactory;
        }

        /// <summary>
        /// Produces the result of one run. A missing network gives a failed result without running
        /// any step. A CommunicationException with status Unauthorized also sets
        /// SecurityEnrollmentRequired, while other failures get a resource message through
        /// context.SetError. The finally block always restores the screen, clears the resolver
        /// caches and hides the dialog, whatever the outcome.
        /// </summary>
        private async Task<SynchronizationResult> Synchronize(ISyncDisplay dlg, bool pushOnly)
        {
            // The context wraps the dialog so that step Start and End calls can report progress to
            // it, and it collects the result returned by every path below.
            var context = new SynchronizationContext(dlg);
            try
            {
                logger.LogInformation("SynchronizeEngine:Synchronize Synchronization started.");
                // Summary is started here and ended once the step count is known, so the dialog
                // shows it as the first stage.
                context.Start(SynchronizationSteps.Summary);

                if (!NetworkService.IsConnected())
                {
                    logger.LogInformation("SynchronizeEngine:Synchronize Device IS NOT connected!");
                    context.SynchronizationResult.ErrorTitle = Properties.Resources.MessageBox_WarningTitle;
                    context.SynchronizationResult.ErrorMessage = Properties.Resources.Synchronization_NetworkFailureBody;
                    context.SynchronizationResult.OverallResult = false;
                }
                else
                {
                    // Keeps the device awake during a long run; the finally block turns this off
                    // again.
                    Xamarin.Essentials.DeviceDisplay.KeepScreenOn = true;

                    // ToList enumerates the iterator completely, building every step delegate and
                    // invoking lsmFactory before any step starts. For example, with a legacy
                    // database present the full sequence holds 3 steps (merge, reload, finalize),
                    // and without one it holds 2.
                    var steps = (pushOnly ? GetPushOnlySequence(context) : GetSequence(context)).ToList();
                    // We use step to have relative step progress (as documents have different number of events)
                    context.TotalSteps = steps.Count;

                    context.End(SynchronizationSteps.Summary);

                    // Invokes each factory, which starts its task, and awaits them together
                    // through WaitAllEventually; the predicate picks out CriticalStepException.
                    // Each step still waits on its predecessor inside SyncStep.
                    await steps
                        .Select(f => f())
                        .WaitAllEventually(4, e => e is CriticalStepException);
                }

                // OverallResult stays false unless the FinalizeSynchronization step ran, since
                // nothing else on the connected path sets it to true.
                FinializeSynchronizationStatus(context);
                return context.SynchronizationResult;
            }
            catch (Mobile.CommunicationException exc)
            {
                logger.LogError(exc, "SynchronizeEngine:CommunicationException on the synchronization process!");
                // A 401 from the backend means the device's credentials were rejected, so the
                // caller is told to enroll again rather than just retry.
                if (exc.StatusCode == HttpStatusCode.Unauthorized)
                {
                    context.SetError(exc, Properties.Resources.Synchronization_FailureForbiddenBody);
                    context.SynchronizationResult.SecurityEnrollmentRequired = true;
                }
                else
                {
                    context.SetError(exc, Properties.Resources.Synchronization_FailureBody);
                }
                return context.SynchronizationResult;
            }
            catch (TransmissionValidationException exc)
            {
                logger.LogError(exc, "SynchronizeEngine:SynchronizeError on the synchronization process!");
                context.SetError(exc, Properties.Resources.Synchronization_FailureValidationBody);
                return context.SynchronizationResult;
            }
            catch (Exception e)
            {
                logger.LogError(e, "SynchronizeEngine:Synchronize", "Error on the synchronization process!");
                context.SynchronizationResult.OverallResult = false;
                context.SetError(e, Properties.Resources.Synchronization_FailureBody);
                return context.SynchronizationResult;
            }
            finally
            {
                // Overwrites the end date set by FinializeSynchronizationStatus, so the result
                // records the true end even on the exception paths.
                context.SynchronizationResult.EndDate = DateTime.Now;
                Xamarin.Essentials.DeviceDisplay.KeepScreenOn = false;
                // Clears resolver caches after every run, successful or not.
                DependencyService.Resolve<ResolverEngine>().ClearPaputAndGtinCaches();
                logger.LogInformation("SynchronizeEngine:Synchronize Synchronization ended");
                dlg.Hide();
            }
        }

        /// <summary>
        /// Sets NeedsTimeCorrection when the device start time differs from the server time by more
        /// than 5 minutes in either direction, or when a document event lies in the future.
        /// Example: SyncStartTime 10:07 and server time 10:00 give 7 minutes, and 7 &gt; 5 flags a
        /// correction; a 3-minute gap does not. Without remote config or a start time the flag
        /// stays false.
        /// </summary>
        private void VerifyMobileTime(SynchronizationContext context)
        {
            context.SynchronizationResult.NeedsTimeCorrection = false;
            if (context == null || context.SynchronizationResult == null || context.RemoteDeviceConfig == null || context.SyncStartTime == DateTimeOffset.MinValue)
            {
                return;
            }
            context.SynchronizationResult.ServerUtcDateTime = context.RemoteDeviceConfig.CurrentServerDateTime;
            // Positive when the device is ahead of the server, negative when behind; Math.Abs
            // below treats both the same.
            var timeDif = (context.SyncStartTime - context.SynchronizationResult.ServerUtcDateTime).TotalMinutes;
            var externalDiffDevices = Math.Abs(timeDif) > 5d;
            context.SynchronizationResult.NeedsTimeCorrection = externalDiffDevices || context.HasDocumentEventInFuture;
            if (context.SynchronizationResult.NeedsTimeCorrection)
            {
                logger.LogError("Device time is out of sync {ServerUtcDateTime}, {DeviceDateTime}", context.SynchronizationResult.ServerUtcDateTime, context.SyncStartTime);
            }
        }

        /// <summary>
        /// Maps the stored SynchronizationResult onto a SyncResults value: Failed when
        /// OverallResult is not true, SuccessWithWarning when a validation error summary has text,
        /// otherwise Success. Its MessagingCenter messages bracket the run for the main menu.
        /// </summary>
        private async Task<SyncResults> GoSynchronize(ISyncDisplay dlg, bool pushOnly)
        {
            if (dlg == null)
            {
                throw new ArgumentNullException("dlg", "Progress Dialog popup cannot be null!");
            }

            // Update MainMenu to show SynchronizationOnGoing animation on synchronization icon 
            MessagingCenter.Send(this, "SynchronizationOnGoing");

            // Sync
            appContext.LastSynchronizationResults = await Synchronize(dlg, pushOnly);
            // Sent after the results are stored, so the menu refresh reads the new
            // LastSynchronizationResults.
            MessagingCenter.Send(this, "RefreshMenu");

            if (appContext.LastSynchronizationResults?.OverallResult != true || appContext.LastSynchronizationResults == null)
                return SyncResults.Failed;
            // Both null and empty count as no validation errors.
            var hasValidationErrors = appContext.LastSynchronizationResults.ValidationErrorSummary != null
                                      && appContext.LastSynchronizationResults.ValidationErrorSummary != string.Empty;
            return hasValidationErrors
                ? SyncResults.SuccessWithWarning
                : SyncResults.Success;

        }
        /// <summary>
        /// Public entry point. Returns AlreadyInProgress when a run is already active, and returns
        /// Failed on any exception; neither case throws to the caller.
        /// </summary>
        public async Task<SyncResults> GoSynchronize(bool pushOnly = false)
        {
            try
            {
                // The flag is checked and then set as two separate steps, with no lock between
                // them.
                if (appContext.SyncOnGoing)
                {
                    return SyncResults.AlreadyInProgress;
                }

                // Reset on both the normal path and the exception path below, so a failed run does
                // not block later ones.
                appContext.SyncOnGoing = true; // To avoid double click on sync.

                // The dialog is disposed when this block exits, after Synchronize has already
                // hidden it in its finally block.
                using (var dlg = new SyncProgressDialog(""))
                {
                    var syncResult = await GoSynchronize(dlg, pushOnly);
                    appContext.SyncOnGoing = false;
                    return syncResult;
                }
            }
            catch (Exception)
            {
                appContext.SyncOnGoing = false;
                return SyncResults.Failed;
            }
        }

        /// <summary>
        /// Sets the end date on the normal path; the finally block in Synchronize sets it again on
        /// every path.
        /// </summary>
        private void FinializeSynchronizationStatus(SynchronizationContext context)
        {
            context.SynchronizationResult.EndDate = DateTime.Now;
        }

        [Obsolete]
        private async Task PushOldCreatedDocuments(SynchronizationContext context, LocalStorage localStorage)
        {
            var trackingDataResult = await SendOldCreatedDocuments(localStorage);

            if (trackingDataResult.NumberOfMsg > 0)
            {
                context.SynchronizationResult.AppendToSummary(string.Format(Properties.Resources.Synchronization_SummaryCreatedDocumentsOut, trackingDataResult.NumberOfMsg));
            }

            if (trackingDataResult.NumberOfMsgInError > 0)
            {
                context.SynchronizationResult.AppendToErrorSummary(string.Format(Properties.Resources.Synchronization_SummaryCreatedDocumentsErrorOut, trackingDataResult.NumberOfMsgInError));
            }
        }

        [Obsolete]
        private async Task<TrackingDataResult> SendOldCreatedDocuments(LocalStorage localStorage)
        {
            var result = new TrackingDataResult();

            var docsToSync = localStorage.FindDocumentsToSynchronize();

            foreach (var sourceDocToSync in docsToSync)
            {
                try
                {
                    await SendOldCreatedDocument(sourceDocToSync, localStorage, result);
                }
                catch (Exception exc)
                {
                    result.NumberOfMsgInError++;
                    logger.LogError(exc, $"SynchronizeEngine:SendCreatedDocuments Error sending document msg to the BackEnd! Status: {exc}. " +
                                        "Document Number: " + sourceDocToSync?.DocumentNumber + ". Document Type: " + sourceDocToSync?.DocumentType);
                }
            }

            return result;
        }

        [Obsolete]
        private async Task SendOldCreatedDocument(Document sourceDocToSync, LocalStorage localStorage, TrackingDataResult result)
        {
            Response response;

            if (sourceDocToSync.DocumentType.Is(DocumentTypes.DeliveryNote))
            {
                response = await facade.SendStoreDeliveryNoteDocument(Helpers.OldPreparationDocumentMapper.MapDocumentToDeliveryNoteDocument(sourceDocToSync, localStorage));
            }
            else
            if (sourceDocToSync.DocumentType.Is(DocumentTypes.Invoice))
            {
                response = await facade.SendStoreInvoiceDocument(Helpers.OldPreparationDocumentMapper.MapDocumentToInvoiceDocument(sourceDocToSync, localStorage));
            }
            else
            if (sourceDocToSync.DocumentType.Is(DocumentTypes.PaymentReceipt))
            {
                response = await facade.SendStorePaymentReceiptDocument(Helpers.OldPreparationDocumentMapper.MapDocumentToPaymentReceiptContainerDocument(sourceDocToSync, localStorage));
            }
            else
            {
                throw new ArgumentOutOfRangeException("The document type " + sourceDocToSync.DocumentType + " is not supported for posting to the BackEnd.");
            }

            // Only a successful response marks the document as sent in local storage; a failed
            // response leaves it unmarked and only logs it.
            if (response.IsSuccess())
            {
                result.NumberOfMsg++;
                localStorage.MarkDocumentAsSent(sourceDocToSync);
            }
            else
            {
                result.NumberOfMsgInError++;
                logger.LogError("SynchronizeEngine:SendCreatedDocument Error sending document msg to the BackEnd! Status: " + response.Status + ". Document Number: " + sourceDocToSync.DocumentNumber + ". Document Type: " + sourceDocToSync.DocumentType);
            }
        }

        [Obsolete]
        private async Task PushOldDocAndEvents(SynchronizationContext context, LocalStorageManager lsm)
        {
            lsm.InstantiateDatabase();
            var ls = lsm.LocalStorage;
            await PushOldCreatedDocuments(context, ls);
            await PushOldTrackingEvents(context, ls);
            lsm.DisposePreviousDatabase();
        }

        [Obsolete]
        private async Task PushOldTrackingEvents(SynchronizationContext context, LocalStorage localStorage)
        {
            // Every dictionary is created here because the push helpers index into them directly.
            var result = new TrackingDataResult
            {
                NumberOfMsg = 0,
                NumberOfMsgInError = 0,
                NumMsgPerType = new Dictionary<string, int>(),
                NumItemsPerType = new Dictionary<string, int>(),
                NumMsgInErrorPerType = new Dictionary<string, int>(),
                NumItemsInErrorPerType = new Dictionary<string, int>()
            };

            var trackingEvents = localStorage.GetTrackingEvents();
            // Merges the object events mapped from tracking events with the pending aggregation
            // events, then sorts them by event time so they are sent to the backend in
            // chronological order.
            var sendList = localStorage.MapTrackingEventsIntoMessages(trackingEvents).Cast<ScanEvent>()
                .Concat<ScanEvent>(localStorage.AggStore.GetAggregationsToSync())
                .OrderBy(se => se.Event.EventDateTime)
                .ToList();
            foreach (var se in sendList)
            {
                // Aggregation events and object events use different facade calls and bookkeeping;
                // an element of any other ScanEvent type is skipped.
                if (se is AggregationEvent msg)
                {
                    await PushAggregationEventOld(localStorage, msg, result);
                }
                else if (se is ObjectEvent msgOe)
                {
                    await PushTrackingEventOld(localStorage, trackingEvents, msgOe, result);
                }
            }

            if (result.NumberOfMsg > 0)
            {
                // Writes one summary line per event type with its item count and message count.
                // NumItemsPerType always holds a key for every key in NumMsgPerType, because both
                // are created together.
                foreach (var numMsgType in result.NumMsgPerType)
                {
                    context.SynchronizationResult.AppendToSummary(string.Format(Properties.Resources.Synchronization_SummaryTrackingByEvent, numMsgType.Key,
                        result.NumItemsPerType[numMsgType.Key], numMsgType.Value));
                }
            }

            // The per-type error dictionaries are filled only when a
            // TransmissionValidationException is caught. Errors from non-success responses raise
            // NumberOfMsgInError but add no per-type lines here.
            if (result.NumberOfMsgInError > 0)
            {
                foreach (var numMsgType in result.NumMsgInErrorPerType)
                {
                    context.SynchronizationResult.AppendToErrorSummaryInSameLine(Properties.Resources.Synchronization_SummaryErrorTrackingByEvent + " ");
                    context.SynchronizationResult.AppendToErrorSummary(string.Format(Properties.Resources.Synchronization_SummaryTrackingByEvent, numMsgType.Key, result.NumItemsInErrorPerType[numMsgType.Key], numMsgType.Value));
                }
            }
        }

        [Obsolete]
        private async Task PushAggregationEventOld(LocalStorage localStorage, AggregationEvent msg, TrackingDataResult result)
        {
            // The resource text for the event type is used both as the dictionary key and as the
            // label in the summary.
            var eventType = ResourceHelper.GetEventFromResources(msg.Event.EventType);

            try
            {
                var response = await facade.SendStoreAggregation(msg);

                if (!response.IsSuccess())
                {
                    result.NumberOfMsgInError++;
                    logger.LogError("SynchronizeEngine:SendAggregationEvents Error sending msg to the BackEnd! Status: " + response.Status + ". EventUID: " + msg.Event.EventUid + ". EventType: " + msg.Event.EventType);
                    return;
                }

                result.NumberOfMsg++;
                if (!result.NumMsgPerType.ContainsKey(eventType))
                {
                    result.NumMsgPerType[eventType] = 0;
                    result.NumItemsPerType[eventType] = 0;
                }

                result.NumMsgPerType[eventType]++;
                // Disaggregation messages may be empty, so we count here an item to show
                // in the sync dialog, even the Items array is empty
                if (msg.Event.EventType != nameof(EventTypes.Disaggregation))
                {
                    result.NumItemsPerType[eventType] += msg.Items.Length;
                }
                else if (msg.Items.Length == 0)
                {
                    result.NumItemsPerType[eventType] += 1;
                }
                else
                {
                    result.NumItemsPerType[eventType] += msg.Items.Length;
                }

                localStorage.MarkEventAsSent(msg.Event.EventUid);
            }
            catch (TransmissionValidationException exc)
            {
                result.NumberOfMsgInError++;

                if (!result.NumMsgInErrorPerType.ContainsKey(eventType))
                {
                    result.NumMsgInErrorPerType[eventType] = 0;
                    result.NumItemsInErrorPerType[eventType] = 0;
                }

                result.NumMsgInErrorPerType[eventType]++;
                result.NumItemsInErrorPerType[eventType] += msg.Items.Length;

                logger.LogError(exc, "SynchronizeEngine:SendAggregationEvents Error sending msg to the BackEnd! EventUID: {EVENTUID}. EventType: {EVENTTYPE}. TransmissionUID: {TRANSMISSIONUID}.", msg.Event.EventUid, msg.Event.EventType, msg.Header.TransmissionUid);
            }
        }

        [Obsolete]
        private async Task PushTrackingEventOld(LocalStorage localStorage, List<Event> trackingEvents, ObjectEvent msg, TrackingDataResult result)
        {
            var eventType = ResourceHelper.GetEventFromResources(msg.Event.EventType);

            try
            {
                var response = await facade.SendStoreEvent(msg);

                if (!response.IsSuccess())
                {
                    result.NumberOfMsgInError++;
                    logger.LogError("SynchronizeEngine:SendStoreEvents Error sending msg to the BackEnd! Status: " + response.Status + ". EventUID: " + msg.Event.EventUid + ". EventType: " + msg.Event.EventType);
                    return;
                }

                result.NumberOfMsg++;
                if (!result.NumMsgPerType.ContainsKey(eventType))
                {
                    result.NumMsgPerType[eventType] = 0;
                    result.NumItemsPerType[eventType] = 0;
                }

                result.NumMsgPerType[eventType]++;
                result.NumItemsPerType[eventType] += msg.Items.Length;

                // These three updates run only after a success response, so an event that was
                // rejected is left unsent in local storage.
                localStorage.ProcessLocalCreatedOrderInfoDocuments(msg.Event.EventUid);
                localStorage.MarkEventAsSent(msg.Event.EventUid);
                localStorage.MarkItemsInTrackedEvents(trackingEvents);
            }
            catch (TransmissionValidationException exc)
            {
                result.NumberOfMsgInError++;

                if (!result.NumMsgInErrorPerType.ContainsKey(eventType))
                {
                    result.NumMsgInErrorPerType[eventType] = 0;
                    result.NumItemsInErrorPerType[eventType] = 0;
                }

                result.NumMsgInErrorPerType[eventType]++;
                result.NumItemsInErrorPerType[eventType] += msg.Items.Length;

                logger.LogError(exc, "SynchronizeEngine:SendStoreEvents Error sending msg to the BackEnd! EventUID: " + msg.Event.EventUid + ". EventType: " + msg.Event.EventType + ". TransmissionUID: " + msg.Header.TransmissionUid + ". ");
            }
        }

        /// <summary>
        /// Builds the push-only sequence: the legacy merge step only when a legacy database exists,
        /// then a finalize step. The finalize step waits, through WhenAllIsSaidAndDone, on the same
        /// wrappers that are yielded.
        /// </summary>
        public IEnumerable<Func<Task>> GetPushOnlySequence(SynchronizationContext context)
        {
            // A local iterator, so lsmFactory is invoked only when pushSteps is built below, not
            // when GetPushOnlySequence is called.
            IEnumerable<Func<Task>> PushSequence()
            {
                var lsm = lsmFactory.Invoke();
                if (lsm.IsLegacyDatabasePresentOnDevice)
                {
                    yield return SyncStep(SynchronizationSteps.MergeLocalAndReceivedDocuments, ctx => PushOldDocAndEvents(ctx, lsm), context);
                }
            }

            var pushSteps = PushSequence()
                .Select(f => SyncExtensions.Lazy(f))
                .ToList();

            foreach (var step in pushSteps)
            {
                yield return () => step.Value;
            }

            yield return SyncStep(SynchronizationSteps.SetOverallResults,
                FinalizeSynchronization, context, pushSteps.WhenAllIsSaidAndDone());
        }

        /// <summary>
        /// Builds the full sequence: legacy merge, then reload of templates and settings after it,
        /// then finalize after the reload. Each stage gets the stage before it as its previous
        /// task.
        /// </summary>
        public IEnumerable<Func<Task>> GetSequence(SynchronizationContext context)
        {
            // Assigned only after the main steps are listed; AfterMainSequence reads it, so it
            // must not be enumerated before that assignment.
            Lazy<Task> afterMainSequenceSteps;

            IEnumerable<Func<Task>> MainSequence()
            {
                var lsm = lsmFactory.Invoke();
                if (lsm.IsLegacyDatabasePresentOnDevice)
                {
                    yield return SyncStep(SynchronizationSteps.MergeLocalAndReceivedDocuments, ctx => PushOldDocAndEvents(ctx, lsm), context);
                }
            }

            IEnumerable<Func<Task>> AfterMainSequence()
            {
                // The reload step waits on every main step; with no legacy database the main list
                // is empty and it waits on nothing.
                var reloadStep = SyncExtensions.Lazy(SyncStep(SynchronizationSteps.RecalculateBalancesAndReloadTemplates, ReloadTemplatesAndSettings, context, afterMainSequenceSteps));
                yield return () => reloadStep.Value;
            }

            var mainSteps = MainSequence()
                .Select(f => SyncExtensions.Lazy(f))
                .ToList();

            foreach (var step in mainSteps)
            {
                yield return () => step.Value;
            }

            afterMainSequenceSteps = mainSteps.WhenAllIsSaidAndDone();

            var afterSteps = AfterMainSequence()
                .Select(f => SyncExtensions.Lazy(f))
                .ToList();

            foreach (var step in afterSteps)
            {
                yield return () => step.Value;
            }
   
            yield return SyncStep(SynchronizationSteps.SetOverallResults,
                FinalizeSynchronization, context, afterSteps.WhenAllIsSaidAndDone());
        }

        /// <summary>
        /// Sets OverallResult to true, then checks the device clock. SyncStep runs it even after an
        /// earlier step failed with an ordinary exception, but not after a communication or
        /// critical failure.
        /// </summary>
        private Task FinalizeSynchronization(SynchronizationContext context)
        {
            context.SynchronizationResult.OverallResult = true;
            VerifyMobileTime(context);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Records the sync start time as the device's last synchronization date inside a Realm
        /// write, then refreshes Realm before reading settings.
        /// </summary>
        private async Task ReloadTemplatesAndSettings(SynchronizationContext context)
        {
            await appContext.Realm.WriteEx(() =>
            {
                appContext.CurrentDevice.LastSynchronizationDate = context.SyncStartTime;
            });
            await appContext.Realm.RefreshAsync();

            // Check if barcode registration changed
            context.OldSsccCompanyPrefixValue = appContext.DeviceSettings.SsccCompanyPrefix;
            context.OldSsccExtensionDigitValue = appContext.DeviceSettings.SsccExtensionDigit;

            // The authorization cache is refreshed only when the device has roles; otherwise the
            // existing cache stays as it is.
            if (appContext.CurrentDevice.Roles != null)
            {
                appContext.AuthorizationProvider.RefreshCache(appContext.CurrentDevice.Roles);
            }
        }
        
        /// <summary>
        /// Wraps a step method in a deferred delegate that first awaits previous. Communication and
        /// critical failures of the previous step propagate, while other failures are ignored
        /// unless executeIfPreviousFailed is false, in which case this step is skipped. A false
        /// precondition also skips the step.
        /// </summary>
        private Func<Task> SyncStep(
            SynchronizationSteps step,
            Func<SynchronizationContext, Task> syncMethod,
            SynchronizationContext context,
            Lazy<Task> previous = null,
            bool executeIfPreviousFailed = true,
            bool critical = false,
            Func<Task<bool>> precondition = null)
        {
            return async () =>
            {
                try
                {
                    // A null previous counts as an already completed task, so the first step
                    // starts at once.
                    await (previous?.Value ?? Task.CompletedTask);
                }
                catch (Mobile.CommunicationException)
                {
                    throw;
                }
                catch (CriticalStepException)
                {
                    throw;
                }
                catch (Exception)
                {
                    // We can still continue on exception
                    if (!executeIfPreviousFailed)
                    {
                        return;
                    }
                }

                // The delegate's method name labels the logs and the error summary entry.
                var methodName = syncMethod.Method.Name;

                if (precondition != null && !await precondition())
                {
                    logger.LogInformation("SynchronizeEngine:Skipping {methodName} precondition is false", methodName);
                    return;
                }
                logger.LogInformation("SynchronizeEngine:Synchronize {methodName} starts", methodName);
                var sw = Stopwatch.StartNew();
                try
                {
                    // Start and End mark the step on the context for progress; End is not called
                    // when the method throws.
                    context.Start(step);
                    await syncMethod(context);
                    context.End(step);
                    sw.Stop();
                    logger.LogInformation("SynchronizeEngine:Synchronize {methodName} done in {elapsed}ms", methodName, sw.ElapsedMilliseconds);
                }
                catch (Mobile.CommunicationException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // Non-communication failures are written to the error summary as "Error on"
                    // plus the method name before being rethrown.
                    AddErrorOnSummary(context, methodName);

                    logger.LogError(e, "SynchronizeEngine:Synchronize {methodName} failed after {elapsed}ms", methodName, sw.ElapsedMilliseconds);
                    if (critical)
                    {
                        // Wrapping only steps marked critical lets the later steps, and the
                        // predicate in Synchronize, tell a fatal failure from one they can
                        // continue past.
                        throw new CriticalStepException(e);
                    }
                    // The rethrown exception reaches the next step's await on previous, which by
                    // default goes on running.
                    throw;
                }
            };
        }

        /// <summary>
        /// Appends a generic error line that names only the method; the detail goes to the log.
        /// </summary>
        private void AddErrorOnSummary(SynchronizationContext context, string methodName)
        {
            context.SynchronizationResult.AppendToErrorSummary("Error on " + methodName);
        }
    }
}
