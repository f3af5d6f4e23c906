/*
 * Keeps the app footer's bound text and icons current: time since the last sync, records still
 * waiting to be sent, Cognex scanner battery, the sync icon and GPS status. A navigation refresh
 * timer reruns FormatLastLocationInfo. A RefreshMenu message reruns the full UpdateFooterDetails
 * chain. A live-notification connection message redraws only the sync icon. The sync-date,
 * pending-count and sync-icon updates and the battery reading catch and log their own exceptions
 * and leave a fallback value in their property, so one failing source does not stop the rest.
 * Dispose removes the three message subscriptions.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Geolocation;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Evribex.Tracking.Logistic.Mobile.Scanner.Cognex;
using Evribex.Tracking.Logistic.Mobile.Synchronization;
using Evribex.Tracking.Logistic.Mobile.Synchronization.RealTime;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class AppFooterViewModel : BasePageViewModel, IDisposable
    {
        /// <summary>
        /// Durations in seconds, compared with TimeSpan.TotalSeconds in FormatDateDiff. A month is
        /// taken as 30 days, so MONTH is 2,592,000.
        /// </summary>
        private const int MINUTE = 60;
        private const int HOUR = 60 * MINUTE;
        private const int DAY = 24 * HOUR;
        private const int MONTH = 30 * DAY;

        /// <summary>
        /// Dependencies are stored before the timer registration and message subscriptions, because
        /// those callbacks read Geolocator and LiveNotification.
        /// </summary>
        public AppFooterViewModel(IScannerManager scannerManager, ILogger<AppFooterViewModel> logger, IGeolocator geolocator,
            ILiveNotification liveNotification) : base(logger)
        {
            ScannerManager = scannerManager;
            Geolocator = geolocator;
            LiveNotification = liveNotification;

            try
            {
                ((NavigationService)NavigationService).RegisterRefreshTimerCallback(FormatLastLocationInfo, RefreshPriority.Normal);
        }
        catch (Exception ex)
        {
                Logger.LogError(ex, "AppFooterViewModel:constructor");
                throw;
            }

            // After each RefreshMenu message, every footer section is refreshed from
            // AppContext.LastSynchronizationResults.
            MessagingCenter.Subscribe<SynchronizationEngine>(this, "RefreshMenu", (sender) =>
            {
                UpdateFooterDetails(AppContext.LastSynchronizationResults);
            });

            // This only toggles the bound flag. The next UpdateLastSyncStatus run sets it back to
            // false.
            MessagingCenter.Subscribe<BackgroundSynchronizer, bool>(this, "LiveNotificationSynchronizing", (sender, args) =>
            {
                LiveNotificationSynchronizing = args;
            });
            // Stores the state that UpdateLastSyncStatus checks together with
            // LiveNotification.IsConnected, then redraws just the sync icon. Errors here are
            // logged as warnings and do not leave the callback.
            MessagingCenter.Subscribe<LiveNotification, bool>(this, "LiveNotificationConnectionChanged", (sender, args) =>
            {
                try
                {
                    isLiveNotificationConnected = args;
                    UpdateLastSyncStatus(AppContext.LastSynchronizationResults);
                }
                catch (Exception exception)
                {
                    Logger.LogWarning(exception, "LiveNotificationConnectionChanged error.");
                }
            });
        }

        /// <summary>
        /// Turns the age of a UTC time into a localized relative phrase by testing thresholds in
        /// rising order against the absolute seconds. Example: a sync 150 seconds ago fails the 60
        /// and 120 checks, passes the 45-minute check, and formats AppFooter_LastSyncMinutes with
        /// t.Minutes = 2.
        /// </summary>
        private string FormatDateDiff(DateTime yourDate)
        {
            // Raw ticks are subtracted from UtcNow, so the argument must already be UTC;
            // UpdateLastSyncDate passes UtcDateTime. A local time would be off by the device's UTC
            // offset.
            TimeSpan t = new TimeSpan(DateTime.UtcNow.Ticks - yourDate.Ticks);
            double delta = Math.Abs(t.TotalSeconds);

            if (delta < 60)
            {
                return Resources.AppFooter_LastSyncSeconds;
            }
            if (delta < 2 * MINUTE)
            {
                return Resources.AppFooter_LastSyncMinute;
            }
            if (delta < 45 * MINUTE)
            {
                // t.Minutes is only the minutes component, but it equals the whole minutes here
                // because delta is under one hour.
                return string.Format(Resources.AppFooter_LastSyncMinutes, t.Minutes);
            }
            if (delta < 90 * MINUTE)
            {
                return Resources.AppFooter_LastSyncHour;
            }
            if (delta < 24 * HOUR)
            {
                // t.Hours is the hours component, which is the whole hours since delta is under 24
                // hours.
                return string.Format(Resources.AppFooter_LastSyncHours, t.Hours);
            }
            if (delta < 48 * HOUR)
            {
                return Resources.AppFooter_LastSyncDay;
            }
            if (delta < 30 * DAY)
            {
                return string.Format(Resources.AppFooter_LastSyncDays, t.Days);
            }
            if (delta < 12 * MONTH)
            {
                // Months count as 30 days: 75 days gives floor(2.5) = 2 and the plural format,
                // while 45 days gives 1 and the singular text.
                int months = Convert.ToInt32(Math.Floor((double) t.Days / 30));
                return months > 1 ? string.Format(Resources.AppFooter_LastSyncMonths, months) : Resources.AppFooter_LastSyncMonth;
            }
            // Years count as 365 days: 800 days gives 2 and the plural format. Anything under 730
            // days gives the singular text.
            int years = Convert.ToInt32(Math.Floor((double) t.Days / 365));
            return years > 1 ? string.Format(Resources.AppFooter_LastSyncYears, years) : Resources.AppFooter_LastSyncYear;
        }

        /// <summary>
        /// Raw date behind LastSynchronization, refreshed by each UpdateLastSyncDate call. It is
        /// null when CurrentDevice has no LastSynchronizationDate.
        /// </summary>
        public DateTimeOffset? LastSyncDateOffset { get; private set; }

        private string lastSynchronization = string.Empty;
        public string LastSynchronization
        {
            get => lastSynchronization;
            set => SetProperty(ref lastSynchronization, value);
        }

        private string trackingDataToTransmit = string.Empty;
        public string TrackingDataToTransmit
        {
            get => trackingDataToTransmit;
            private set => SetProperty(ref trackingDataToTransmit, value);
        }

        private string cognexBatteryCharge = string.Empty;
        public string CognexBatteryCharge
        {
            get => cognexBatteryCharge;
            private set => SetProperty(ref cognexBatteryCharge, value);
        }

        private bool geoLocationRequired;
        public bool GeoLocationRequired
        {
            get => geoLocationRequired;
            set => SetProperty(ref geoLocationRequired, value);
        }

        private string geoLocationInfoLabel = string.Empty;
        public string GeoLocationInfoLabel
        {
            get => geoLocationInfoLabel;
            set => SetProperty(ref geoLocationInfoLabel, value);
        }

        private ImageSource geoLocationInfoImage;
        public ImageSource GeoLocationInfoImage
        {
            get => geoLocationInfoImage;
            set => SetProperty(ref geoLocationInfoImage, value);
        }

        private bool liveNotificationSynchronizing;
        public bool LiveNotificationSynchronizing
        {
            get => liveNotificationSynchronizing;
            set => SetProperty(ref liveNotificationSynchronizing, value);
        }

        /// <summary>
        /// Last value received through LiveNotificationConnectionChanged. It starts false, so while
        /// live notification is enabled the footer shows the disconnected icon until a true message
        /// arrives.
        /// </summary>
        private bool isLiveNotificationConnected;

        private bool sync;
        public bool Sync
        {
            get => sync;
            set => SetProperty(ref sync, value);
        }

        private bool syncOk;
        public bool SyncOk
        {
            get => syncOk;
            set => SetProperty(ref syncOk, value);
        }

        private bool syncFailed;
        public bool SyncFailed
        {
            get => syncFailed;
            set => SetProperty(ref syncFailed, value);
        }

        private string animatedFooterSyncIcon = string.Empty;
        public string AnimatedFooterSyncIcon
        {
            get => animatedFooterSyncIcon;
            set => SetProperty(ref animatedFooterSyncIcon, value);
        }

        private ImageSource footerSyncIcon;
        public ImageSource FooterSyncIcon
        {
            get => footerSyncIcon;
            set => SetProperty(ref footerSyncIcon, value);
        }

        /// <summary>
        /// Read from ScannerManager on every access, so the next battery update picks up a scanner
        /// switch.
        /// </summary>
        private IScanner Scanner => ScannerManager.CurrentScanner;
        private IScannerManager ScannerManager { get; }
        private IGeolocator Geolocator { get; }
        private ILiveNotification LiveNotification { get; }

        /// <summary>
        /// Builds the "last synchronized" label from CurrentDevice.LastSynchronizationDate, or
        /// shows the not-synced message when no date is present.
        /// </summary>
        public void UpdateLastSyncDate()
        {
            var syncDateInfo = string.Empty;

            try
            {
                // Assigned before the device is read, so this text remains if CurrentDevice is
                // missing and the next line throws.
                syncDateInfo = Resources.AppFooter_DatabaseNotSyncMessage;

                LastSyncDateOffset = AppContext.CurrentDevice.LastSynchronizationDate;

                if (LastSyncDateOffset.HasValue)
                {
                    var syncDate = LastSyncDateOffset.Value.UtcDateTime;
                    syncDateInfo = string.Format(Resources.AppFooter_DatabaseSyncMessageFormat, FormatDateDiff(syncDate));
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "AppFooterViewModel:UpdateLastSyncDate");
            }
            finally
            {
                // The finally block publishes whatever text was reached, so the label is replaced
                // even after a logged exception.
                LastSynchronization = syncDateInfo;
            }
        }
        /// <summary>
        /// Shows how many records are still waiting to be sent. If counting fails, the label
        /// becomes empty.
        /// </summary>
        private void UpdateTrackingData()
        {
            // Sums two counts. The first covers finalized events that are not preparations and are
            // either not synced or exporting. The second covers documents created on this device
            // and not yet synchronized, with a type of delivery note, invoice or payment receipt.
            int countListMessagesToSynchronize()
            {
                return AppContext.Realm.All<REvent>().Count(e => (e.SyncState == SyncState.NotSynced || e.SyncState == SyncState.Exporting) && e.Finalized && !e.EventPreparation)
                    + AppContext.Realm.All<RDocument>().ToListHackP1().Count(d => d.CreatedOnMobile && !d.IsSynchronized && (d.DocumentType == DocumentTypes.DeliveryNote.ToString() || d.DocumentType == DocumentTypes.Invoice.ToString() || d.DocumentType == DocumentTypes.PaymentReceipt.ToString()));
            }

            var infoTransmissionDataToSend = string.Empty;

            try
            {
                infoTransmissionDataToSend = string.Format(Resources.AppFooter_TransmissionSizeFormat, countListMessagesToSynchronize());
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "AppFooterViewModel:UpdateTrackingData");
            }
            finally
            {
                TrackingDataToTransmit = infoTransmissionDataToSend;
            }
        }
        /// <summary>
        /// Refreshes all four footer areas in turn. The sync icon follows the result the caller
        /// passes in, not AppContext.
        /// </summary>
        public void UpdateFooterDetails(SynchronizationResult lastSyncStatus)
        {
            UpdateBatteryLevelIndicator();
            UpdateLastSyncDate();
            UpdateTrackingData();
            UpdateLastSyncStatus(lastSyncStatus);
        }
        public void UpdateBatteryLevelIndicator()
        {
            // Cleared first, so with no scanner, or a scanner that is not a Cognex DataMan, the
            // battery text is hidden instead of keeping a stale reading.
            CognexBatteryCharge = string.Empty;

            if (!(Scanner is IDataManManager dataManManager) || dataManManager.GetScannerType() != ScannerType.CognexScanner)
            {
                return;
            }

            try
            {
                int batteryCharge = dataManManager.GetBatteryCharge();
                int? batteryTemperature = dataManManager.GetTemperature();

                Logger.LogDebug("AppFooterViewModel:UpdateBatteryLevelIndicator Timer is updating battery status: {BATLEVEL}%", batteryCharge);

                // A charge of 0 or below is shown as unreadable. A temperature is converted with
                // (value - 32) * 5 / 9 in integer arithmetic, for example 98 gives 36.
                CognexBatteryCharge = batteryCharge > 0
                    ? (batteryTemperature.HasValue
                        ? string.Format(Resources.AppFoter_ExternalDeviceBatteryFullStatus, batteryCharge, (batteryTemperature.Value - 32) * 5 / 9)
                        : string.Format(Resources.AppFoter_ExternalDeviceBattery, batteryCharge)
                      )
                    : (Resources.AppFooter_CannotGetBatteryStatus);
            }
            catch (Exception exception)
            {
                // Any read error replaces the text with the cannot-get-status message.
                CognexBatteryCharge = Resources.AppFooter_CannotGetBatteryStatus;
                Logger.LogError(exception, "AppFooterViewModel:UpdateBatteryLevelIndicator");
            }
        }
        /// <summary>
        /// Chooses the static and animated sync icons: disconnected, neutral, ok or failed.
        /// </summary>
        private void UpdateLastSyncStatus(SynchronizationResult lastSynchronizationResults)
        {
            try
            {
                // Every run clears the live-notification spinner flag, including the disconnected
                // early return.
                LiveNotificationSynchronizing = false;
                if (LiveNotification.IsEnabled)
                {
                    // The icon shows disconnected if either the service reports it or the last
                    // connection message did. The animated icon keeps its previous value on this
                    // path.
                    if (!LiveNotification.IsConnected || !isLiveNotificationConnected)
                    {
                        FooterSyncIcon = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.SyncDisconnected.png");
                        return;
                    }
                }
                // With no results yet, the neutral sync icons are shown.
                if (lastSynchronizationResults == null)
                {
                    FooterSyncIcon = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.Sync.png");
                    AnimatedFooterSyncIcon = "Sync.gif";
                    return;
                }
                else if (lastSynchronizationResults.OverallResult)
                {
                    FooterSyncIcon = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.Sync.Ok.png");
                    AnimatedFooterSyncIcon = "Sync.Ok.gif";
                        return;
                    }
                else
                {
                    FooterSyncIcon = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.Sync.Failed.png");
                    AnimatedFooterSyncIcon = "Sync.Failed.gif";
            }
        }
            catch (Exception exception)
        {
                // Falls back to the failed icons if reading the result or loading an image throws.
                Logger.LogError(exception, "AppFooterViewModel:UpdateLastSyncStatus");
                FooterSyncIcon = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.Sync.Failed.png");
                AnimatedFooterSyncIcon = "Sync.Failed.gif";

            }
        }
        /// <summary>
        /// Called by the refresh timer. It sets the GPS indicator colour and label from the
        /// geolocator's status.
        /// </summary>
        private void FormatLastLocationInfo()
        {
            // When location is not required, the flag hides the indicator and the label and image
            // keep their previous values.
            GeoLocationRequired = AppContext.DeviceSettings.LocationRequired;

            if (!AppContext.DeviceSettings.LocationRequired)
            {
                return;
            }

            // A stopped geolocator supplies its last valid fix, otherwise its best current one.
            // Validity only matters in the Active and Timeout cases, which turn the indicator blue
            // when the fix is not valid.
            Location lastValidLocation = Geolocator.LocationStatus == LocationStatusEnum.GeolocatorStopped
                ? Geolocator.LastValidLocation
                : Geolocator.BestLocation;
            bool lastLocationIsValid = false;

            if (lastValidLocation != null)
            {
                lastLocationIsValid = lastValidLocation.IsLocationValid();
            }

            // Green is the default, so the Active and Timeout cases only need to override it.
            GeoLocationInfoImage = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.GpsIndicatorGreen.png");

            Location location = Geolocator.CurrentLocation;

            switch (Geolocator.LocationStatus)
            {
                case LocationStatusEnum.GeolocatorActive:
                    {
                        GeoLocationInfoLabel = Resources.GeoLocation_AcquiringNewLocation;
                        if (!lastLocationIsValid)
                        {
                            GeoLocationInfoImage = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.GpsIndicatorBlue.png");
                        }

                        break;
                    }
                case LocationStatusEnum.GeolocatorTimeout:
                    {
                        // A missing location or accuracy is shown as 0.
                        float accuracy = 0f;

                        if (location != null && location.Accuracy != null)
                        {
                            accuracy = location.Accuracy.Value;
                        }

                        GeoLocationInfoLabel = string.Format(Resources.GeoLocation_NotPrecise, accuracy);

                        if (!lastLocationIsValid)
                        {
                            GeoLocationInfoImage = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.GpsIndicatorBlue.png");
                        }

                        break;
                    }
                case LocationStatusEnum.NoLocationPermissions:
                    {
                        GeoLocationInfoLabel = Resources.GeoLocation_NoPermissions;
                        GeoLocationInfoImage = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.GpsIndicatorRed.png");
                        break;
                    }
                case LocationStatusEnum.UnableToGetLocation:
                    {
                        GeoLocationInfoLabel = Resources.GeoLocation_UnableToGetLocation;
                        GeoLocationInfoImage = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.GpsIndicatorRed.png");
                        break;
                    }
                // Handles every other status, including a stopped geolocator, and shows the
                // current fix. A null location formats its coordinates as empty text through
                // string.Format.
                default:
                    {
                        string geoLocationInfoLabel;
                        
                        try
                        {
                            float accuracy = 0f;

                            if (location != null && location.Accuracy != null)
                            {
                                accuracy = location.Accuracy.Value;
                            }

                            geoLocationInfoLabel = string.Format(Resources.GeoLocation_LocationMask, location?.Lat, location?.Lon, accuracy);
                        }
                        catch (Exception exception)
                        {
                            Logger.LogError(exception, "AppFooterViewModel:FormatLastLocationInfo");
                            geoLocationInfoLabel = Resources.AppFooter_CannotGetLocation;
                        }
                        
                        GeoLocationInfoLabel = geoLocationInfoLabel;
                        GeoLocationInfoImage = CachedImageSource.GetCachedImageSource("Evribex.Tracking.Logistic.Mobile.Images.Misc.GpsIndicatorGreen.png");

                        break;
                    }
            }
        }

        /// <summary>
        /// Removes the three MessagingCenter subscriptions made in the constructor.
        /// </summary>
        public void Dispose()
        {
            MessagingCenter.Unsubscribe<SynchronizationEngine>(this, "RefreshMenu");
            MessagingCenter.Unsubscribe<BackgroundSynchronizer, bool>(this, "LiveNotificationSynchronizing");
            MessagingCenter.Unsubscribe<LiveNotification, bool>(this, "LiveNotificationConnectionChanged");
        }
    }
}
