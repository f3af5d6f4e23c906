using System;
using System.Collections.Generic;
using System.Text;
using Evribex.Tracking.Logistic.Mobile.Enums;

namespace Evribex.Tracking.Logistic.Mobile.Synchronization
{
    /// <summary>
    /// What a synchronization does; the screens' names for a full synchronization are aliases of Full.
    /// </summary>
    public enum SyncTypes
    {
        Full,
        PushOnly,
        LiveNotification,

        FullSync = Full,
        Manual = Full,
        Mandatory = Full,
        UserInitiated = Full
    }

    /// <summary>
    /// How a synchronization ended; the screens and the engines spell some outcomes differently.
    /// </summary>
    public enum SyncResults
    {
        Success,
        SuccessWithWarning,
        Error,
        Skip,
        Canceled,
        SecurityEnrollmentRequired,

        Successful = Success,
        InError = Error,
        Failed = Error,
        Skipped = Skip,
        AlreadyInProgress = Skip
    }

    /// <summary>
    /// The steps of a synchronization. The engine's step names are aliases of the names the progress display knows.
    /// </summary>
    public enum SynchronizationSteps
    {
        InitializingSynchronization,
        SendingDeviceDetails,
        RetrievingTrackingLocationDetails,
        TrackingData,
        RetrievingBusinessEntities,
        RetrievingProducts,
        RetrievingAggregations,
        RetrievingDispatchAdvices,
        SendingNotifications,
        SendingCreatedDocuments,
        RetrievingItemTypes,
        RetrievingDeviceConfiguration,
        RetrievingBlackListedItems,
        PreparationEvents,
        RequestingSsccCodes,
        RequestCodeFormats,
        ReloadingTemplatesAndSettings,
        FinalizingSynchronization,
        CleaningUpOldDeviceData,
        RetrievingLatestStockMovements,
        PushLogs,
        Done,
        MergeLocalAndReceivedDocuments,
        RecalculateBalancesAndReloadTemplates,
        SetOverallResults,
        Summary,

        PushTrackingEvents = TrackingData,
        PushDeviceProperties = SendingDeviceDetails,
        PushNotifications = SendingNotifications,
        PullBusinessEntities = RetrievingBusinessEntities,
        PullProducts = RetrievingProducts,
        PullCodeFormats = RequestCodeFormats,
        PullDescriptorTypes = RetrievingItemTypes,
        PullDeviceConfiguration = RetrievingDeviceConfiguration,
        PullSsccCodes = RequestingSsccCodes,
        PullTrackingLocationUsers = RetrievingTrackingLocationDetails,
        Finalization = FinalizingSynchronization
    }

    /// <summary>
    /// What shows a synchronization's progress.
    /// </summary>
    public interface ISyncDisplay : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
        bool IsShowing { get; }
        void ShowStepInfo(string stepInfo);
        void Hide();
        void Show();
    }

    /// <summary>
    /// The outcome of a synchronization, with the summary the result screen shows.
    /// </summary>
    public class SynchronizationResult
    {
        private readonly StringBuilder summary = new StringBuilder();
        private readonly StringBuilder errorSummary = new StringBuilder();

        public bool OverallResult { get; set; }
        public string ErrorTitle { get; set; }
        public string ErrorMessage { get; set; }
        public Exception SynchronizationException { get; set; }
        public DateTime EndDate { get; set; }
        public bool SecurityEnrollmentRequired { get; set; }
        public bool NeedsTimeCorrection { get; set; }
        public bool UpgradeMobileVersion { get; set; }
        public bool OutdatedMobileVersion { get; set; }
        public Version LatestMobileVersion { get; set; }
        public DateTimeOffset ServerUtcDateTime { get; set; }
        public ScanModes CurrentOperationMode { get; set; }

        /// <summary>
        /// The lines describing what was exchanged.
        /// </summary>
        public string SyncSummary => summary.ToString();

        /// <summary>
        /// The lines describing what went wrong.
        /// </summary>
        public string ValidationErrorSummary => errorSummary.ToString();

        public bool SynchronizedSomething => summary.Length > 0;

        public void AppendToSummary(string line) => summary.AppendLine(line);

        public void AppendToSummary(string format, params object[] args) => summary.AppendLine(string.Format(format, args));

        public void AppendToErrorSummary(string line) => errorSummary.AppendLine(line);

        /// <summary>
        /// Continues the current error line.
        /// </summary>
        public void AppendToErrorSummaryInSameLine(string text) => errorSummary.Append(text);
    }

    /// <summary>
    /// Counts of the tracking messages sent, and of those in error, per event type.
    /// </summary>
    public class TrackingDataResult
    {
        public int NumberOfMsg { get; set; }
        public int NumberOfMsgInError { get; set; }
        public Dictionary<string, int> NumMsgPerType { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> NumItemsPerType { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> NumMsgInErrorPerType { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, int> NumItemsInErrorPerType { get; set; } = new Dictionary<string, int>();
        public Dictionary<string, List<int>> ValidationErrorPerType { get; set; } = new Dictionary<string, List<int>>();
    }
}

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Operation modes of a synchronization result that are no scan operation.
    /// </summary>
    public static class OperationModes
    {
        /// <summary>
        /// The device was disabled by the server; no operation may follow.
        /// </summary>
        public const ScanModes MobileDisabled = (ScanModes)(-1);
    }
}
