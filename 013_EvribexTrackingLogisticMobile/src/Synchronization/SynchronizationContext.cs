/*
 * Holds the state of one synchronization run and turns step progress into display updates. The
 * constructor records the display and the start time, and InitializeSynchronizationDates copies
 * the last-sync dates for each entity kind from the stored device record. Start, Update and End
 * record each step in a concurrent map. After every change they rebuild the display title from the
 * running steps and the percentage from the finished ones against TotalSteps. SetError stores a
 * failure in SynchronizationResult.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Repository.Transmission.Interfaces.Messages;
using Model = Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    public class SynchronizationContext
    {
        /// <summary>
        /// Created in the constructor and only set there, so it is not null; SetError fills its
        /// error fields.
        /// </summary>
        public SynchronizationResult SynchronizationResult { get; private set; }

        /// <summary>
        /// Set to the local time when the context is created; callers may overwrite it.
        /// </summary>
        public DateTimeOffset SyncStartTime { get; set; }

        public ISyncDisplay ProgressDialog { get; private set; }

        public Device RemoteDeviceConfig { get; set; }

        public DateTimeOffset? LastSyncDate { get; set; }

        public DateTimeOffset? LastServerProductDate { get; set; }

        public DateTimeOffset? LastServerBusinessEntityDate { get; set; }

        public string LastServerBusinessEntityTags { get; set; }

        public DateTimeOffset? LastServerItemTypeDate { get; set; }

        public DateTimeOffset? LastServerEventTypeDate { get; set; }

        public DateTimeOffset? LastServerStockItemDate { get; set; }

        public DateTimeOffset? LastServerAggregationDate { get; set; }

        public DateTimeOffset? LastServerTrackedEventDate { get; set; }

        public DateTimeOffset? LastServerBlackListedItemDate { get; set; }

        public DateTimeOffset? LastUserSynchDate { get; set; }

        public DateTimeOffset? LastServerPreparationEventDate { get; set; }

        public DateTimeOffset? LastServerShipmentEventDate { get; set; }

        public DateTimeOffset? LastCertificateCheckDate { get; set; }

        public int ChunkSizeValue { get; set; } 

        public bool HasDocumentEventInFuture { get; set; }

        public string OldSsccCompanyPrefixValue { get; set; }

        public int OldSsccExtensionDigitValue { get; set; }

        public long OldSsccCurrentIndex { get; set; }

        public bool RefreshAccessToken { get; set; }

        /// <summary>
        /// Denominator of the percentage and must be positive before the first Start, Update or
        /// End; with zero, the float division yields NaN or infinity, and the int cast gives no
        /// defined percentage.
        /// </summary>
        public int TotalSteps { get; set; }

        /// <summary>
        /// A step counts as completed once its stored value is null; started or updated steps hold
        /// non-null progress and are not counted.
        /// </summary>
        public int CompletedSteps => this.currentSteps.Count(cs => cs.Value == null);
        /// <summary>
        /// Maps each started, updated or ended step to its progress. Null marks a finished step, so
        /// passing null to Update counts that step as done.
        /// </summary>
        readonly ConcurrentDictionary<SynchronizationSteps, object> currentSteps = new ConcurrentDictionary<SynchronizationSteps, object>();
        
        /// <summary>
        /// Lists running steps only. A ConcurrentDictionary does not guarantee enumeration order,
        /// so the order of messages in the title may vary.
        /// </summary>
        public IEnumerable<(SynchronizationSteps step, object progress)> CurrentSteps =>
            this.currentSteps.Where(s => s.Value != null).Select(s => (s.Key, s.Value));
 
        public SynchronizationContext(ISyncDisplay dlg)
        {
            this.SynchronizationResult = new SynchronizationResult();
            this.ProgressDialog = dlg;
            this.SyncStartTime = DateTimeOffset.Now;
        }

        /// <summary>
        /// Copies each stored date and the business-entity tags as they are, nulls included;
        /// LastSyncDate comes from LastSynchronizationDate.
        /// </summary>
        public void InitializeSynchronizationDates(Model.RDevice currentDevice)
        {
            this.LastSyncDate = currentDevice.LastSynchronizationDate;
            this.LastServerProductDate = currentDevice.LastServerProductDate;
            this.LastServerBusinessEntityDate = currentDevice.LastServerBusinessEntityDate;
            this.LastServerBusinessEntityTags = currentDevice.LastServerBusinessEntityTags;
            this.LastServerItemTypeDate = currentDevice.LastServerItemTypeDate;
            this.LastServerEventTypeDate = currentDevice.LastServerEventTypeDate;
            this.LastServerStockItemDate = currentDevice.LastServerStockItemDate;
            this.LastServerAggregationDate = currentDevice.LastServerAggregationDate;
            this.LastServerTrackedEventDate = currentDevice.LastServerTrackedEventDate;
            this.LastServerBlackListedItemDate = currentDevice.LastServerBlackListedItemDate;
            this.LastUserSynchDate = currentDevice.LastUserSynchDate;
            this.LastServerPreparationEventDate = currentDevice.LastServerPreparationEventDate;
            this.LastServerShipmentEventDate = currentDevice.LastServerShipmentEventDate;
            this.LastCertificateCheckDate = currentDevice.LastCertificateCheckDate;
        }

        /// <summary>
        /// Overwrites any earlier error. The title comes from the resource; the message and
        /// exception come from the caller.
        /// </summary>
        public void SetError(Exception ex, string errorMessage)
        {
            this.SynchronizationResult.ErrorTitle = Properties.Resources.MessageBox_ErrorTitle;
            this.SynchronizationResult.ErrorMessage = errorMessage;
            this.SynchronizationResult.SynchronizationException = ex;
        }

        public void Start(SynchronizationSteps step)
        {
            // TryAdd leaves an existing entry untouched: a step that already ended stays
            // completed, and a running step keeps its progress. The empty string is non-null, so a
            // new step shows as running with no progress text.
            this.currentSteps.TryAdd(step, string.Empty);
            this.UpdateProgressDialog();
        }

        public void End(SynchronizationSteps step)
        {
            // Stores null whether or not the step was started, so ending a step that was never
            // started still counts it as completed.
            this.currentSteps.AddOrUpdate(step, (object)null, (s, a) => null);
            this.UpdateProgressDialog();
        }

        /// <summary>
        /// Passes the message straight to the display; the dialog display ignores it and the live
        /// display shows it as a toast.
        /// </summary>
        public void ShowStepInfo(string syncInfo)
        {
            this.ProgressDialog.ShowStepInfo(syncInfo);
        }

        public void Update(SynchronizationSteps step, object progress)
        {
            // Adds the step if it was never started, so Update alone makes a step show as running.
            this.currentSteps.AddOrUpdate(step, progress, (s, a) => progress);
            this.UpdateProgressDialog();
        }

        void UpdateProgressDialog()
        {
            var dlg = this.ProgressDialog;

            // Truncated percentage of finished steps: with 3 of 8 done, 3/8*100 = 37.5 becomes 37.
            // Nothing here caps it, so more ended steps than TotalSteps gives a value above 100.
            var complete = (int)((float)this.CompletedSteps / (float)this.TotalSteps * 100f);

            // The title joins one block per running step, each starting with the filler line and
            // ending in a newline; with no running step the title is empty.
            dlg.Title = string.Join("", this.CurrentSteps.Select(currentStep => 
            {
                switch (currentStep.step)
                {
                    case SynchronizationSteps.InitializingSynchronization:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_InitializingSynchronization, currentStep.progress);

                    case SynchronizationSteps.SendingDeviceDetails:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_SendingDeviceDetails, currentStep.progress);

                    case SynchronizationSteps.RetrievingTrackingLocationDetails:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_RetrievingTrackingLocationDetails, currentStep.progress);

                    case SynchronizationSteps.TrackingData:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_TrackingData, currentStep.progress);

                    case SynchronizationSteps.RetrievingBusinessEntities:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_RetrievingBusinessEntities, currentStep.progress);

                    case SynchronizationSteps.RetrievingProducts:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_RetrievingProducts, currentStep.progress);

                    case SynchronizationSteps.RetrievingAggregations:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_RetrievingAggregations, currentStep.progress);

                    case SynchronizationSteps.RetrievingDispatchAdvices:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_RetrievingDispatchAdvices, currentStep.progress);

                    case SynchronizationSteps.SendingNotifications:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_SendingNotifications, currentStep.progress);

                    case SynchronizationSteps.SendingCreatedDocuments:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_SendingCreateDocuments, currentStep.progress);

                    case SynchronizationSteps.RetrievingItemTypes:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_RetrievingItemTypes, currentStep.progress);

                    case SynchronizationSteps.RetrievingDeviceConfiguration:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_RetrievingDeviceConfiguration, currentStep.progress);

                    case SynchronizationSteps.RetrievingBlackListedItems:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_RetrievingBlackListedItems, currentStep.progress);

                    case SynchronizationSteps.PreparationEvents:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_PreparationEvent, currentStep.progress);

                    case SynchronizationSteps.RequestingSsccCodes:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_RequestingSsccCodes, currentStep.progress);

                    case SynchronizationSteps.RequestCodeFormats:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_RequestCodeFormats, currentStep.progress);

                    case SynchronizationSteps.ReloadingTemplatesAndSettings:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_ReloadingTemplatesAndSettings, currentStep.progress);

                    case SynchronizationSteps.FinalizingSynchronization:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_FinalizingSynchronization, currentStep.progress);

                    case SynchronizationSteps.CleaningUpOldDeviceData:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_CleaningUpOldDeviceData, currentStep.progress);

                    case SynchronizationSteps.RetrievingLatestStockMovements:
                        return GenerateTitleMessage(Logistic.Mobile.Properties.Resources.Synchronization_RetrievingStockMovements, currentStep.progress);

                    // Steps without a resource message show their enum name and progress, without
                    // the filler line.
                    default:
                        return $"SyncStep: {currentStep.step} {currentStep.progress}";
                }
            }));

            dlg.PercentComplete = complete;
        }

        /// <summary>
        /// Length of the longest listed message, computed once when the type is initialized. Only
        /// the resources listed here affect the filler width.
        /// </summary>
        static readonly int _maxLenghtOfAllMsgs = new int[]
        {
            Logistic.Mobile.Properties.Resources.Synchronization_InitializingSynchronization.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_SendingDeviceDetails.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_TrackingData.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_RetrievingBusinessEntities.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_RetrievingTrackingLocationDetails.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_RetrievingProducts.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_RetrievingAggregations.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_RetrievingDispatchAdvices.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_UpdateMessageStatus.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_SendingNotifications.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_SendingCreateDocuments.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_RetrievingItemTypes.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_RetrievingStock.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_RetrievingDeviceConfiguration.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_RetrievingBlackListedItems.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_PreparationEvent.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_ReloadingTemplatesAndSettings.Length,
            Logistic.Mobile.Properties.Resources.Synchronization_RequestingSsccCodes.Length,
        }.Max();

        /// <summary>
        /// A line of spaces four times the longest message, then a newline: for a longest message
        /// of 30 characters it holds 120 spaces. It must stay below _maxLenghtOfAllMsgs, because
        /// static initializers run in declaration order and would otherwise read 0.
        /// </summary>
        static readonly string _titleFiller = new string(' ', _maxLenghtOfAllMsgs * 4) + "\n";

        /// <summary>
        /// Builds filler line, message, progress and a newline. String interpolation formats
        /// progress, so an empty string or null adds nothing, and a value such as 42 follows the
        /// message directly.
        /// </summary>
        public static string GenerateTitleMessage(string titleMessage, object progress)
       => $"{_titleFiller}{titleMessage}{progress}\n";
    }
}
