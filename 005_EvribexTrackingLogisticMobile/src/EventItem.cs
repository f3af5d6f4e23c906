/*
 * Wraps a stored REvent as a bindable list item and turns its raw fields into display values: the
 * translated event type, a local date and time, the document number and destination, an item
 * count, and an icon name, color and text for both the local sync state and the remote
 * transmission status. Nearly every property is computed from Event on each read, so edits to the
 * underlying event show up on the next read. Only the SyncState and DocumentNumber setters raise
 * PropertyChanged. The static ToIcon and GetStatusColor map a raw numeric status without needing
 * an instance.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Helpers;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Services;
using Evribex.Tracking.Logistic.Mobile.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class EventItem : ITransmissionStatusEvent, INotifyPropertyChanged
    {
        /// <summary>
        /// Shared icon palette that SyncIconColor and GetStatusColor pick from, although some sync
        /// states use the framework's own Red and Black instead.
        /// </summary>
        private static Color DangerIconColor = Color.FromHex("d45434");
        private static Color WarnIconColor = Color.FromHex("d89c4d");
        private static Color SuccessIconColor = Color.DarkGreen;
        private static Color DefaultIconColor = Color.FromHex("8d909e");
        private static Color BlueIconColor = Color.FromHex("9fafdf");
        private static Color DarkIconColor = Color.FromHex("3d404f");

        /// <summary>
        /// SyncState, TransmissionStatus and DocumentNumber write their new values into this Event
        /// rather than into fields of their own.
        /// </summary>
        public EventItem(REvent evt)
        {
            Event = evt;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public REvent Event { get; }

        public SynchronizationState SyncState
        {
            get => (SynchronizationState)Event.SyncState;
            // The state is stored on the event as a byte. Only SyncIcon, SyncIconColor,
            // SyncStatusText and DateTime are announced to bindings here.
            set
            {
                // The enum is cast to a byte, so a value reads back unchanged only if it fits in a
                // byte.
                Event.SyncState = (byte)value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SyncIcon)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SyncIconColor)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SyncStatusText)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DateTime)));
            }
        }

        /// <summary>
        /// The comparison is on the stored type name, so only Disaggregation counts as outgoing;
        /// every other name, including unknown ones, counts as scanned.
        /// </summary>
        public EventState EventState => Event.EventType == nameof(EventTypes.Disaggregation) ? EventState.OutgoingItems : EventState.ScannedItems;

        public DateTimeOffset EventCreationDate => Event.EventDateTimeUtc;

        /// <summary>
        /// Event keeps its type as a string, and the resource helper converts that name back to the
        /// enum.
        /// </summary>
        public EventTypes EventType => ResourceHelper.GetEventTypeFromString(Event.EventType);

        public RTransmissionStatus TransmissionStatus
        {
            get => Event.TransmissionStatus;
            // Setting this raises no change notification, so the bound transmission icon, text and
            // color refresh only when the bindings read them again.
            set => Event.TransmissionStatus = value;
        }

        public string EventTypeTranslated
        {
            get
            {
                // Generic events carry their real type in an "event_type" property. That raw value
                // is shown untranslated, and the literal "Generic" is used when the property is
                // missing or its value is null.
                if (EventType == EventTypes.Generic)
                {
                    var eventTypeProperty = Event.Properties.FirstOrDefault(p => p.Name == "event_type");
                    return eventTypeProperty?.Value ?? nameof(EventTypes.Generic);
                }

                return ResourceHelper.GetEventFromResources(EventType);
            }
        }

        public string EventUid => Event.EventUid;

        public ScanModes ScanMode { get; set; }

        public string DocumentUid => Event.Document?.DocumentUid;

        public string DocumentNumber {
            get => Event.Document?.DocumentNumber;
            set
            {
                // Null is rejected even when there is no document. Any other value is stored only
                // if a document exists, yet the notification is raised in both cases.
                if (value == null)
                {
                    throw new InvalidOperationException("Document number cannot be set to null.");
                }
                if (Event.Document is not null)
                {
                    Event.Document.DocumentNumber = value;
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DocumentNumber)));
            }
        }
        public IList<RBusinessEntity> DocumentBusinessEntities => Event.Document?.BusinessEntities;

        /// <summary>
        /// Date takes the calendar day in UTC while DateTime converts to local time, so near
        /// midnight the two can disagree: 23:30 UTC under a +02:00 offset gives that day here but
        /// 01:30 on the next day below.
        /// </summary>
        public string Date => Event.EventDateTimeUtc.DateTime.ToShortDateString();

        public string DateTime
        {
            get
            {
                // The offset in effect now is applied to events of any date, e.g. 10:00 UTC read
                // while local time is +02:00 shows as 12:00; the text uses the current culture's
                // default format.
                var offset = new DateTimeOffset(System.DateTime.Now).Offset;
                var eventDateTime = Event.EventDateTimeUtc.ToOffset(offset);
                return eventDateTime.DateTime.ToString();
            }
        }

        public string DestinationName
        {
            get
            {
                // Takes the first business entity whose type id is 5. With no document, no
                // entities or no match, the result is an empty string, not null.
                var entity = DocumentBusinessEntities?.FirstOrDefault(be => be.BusinessEntityTypeId == 5);
                if (entity != null)
                {
                    return $"({Resources.template_destination}: {entity.Name})";
                }
                return string.Empty;
            }
        }

        public int ScannedItemsCount
        {
            get
            {
                // Item quantities are summed, and for Disaggregation events the quantities of
                // every item's aggregated children are added on top, e.g. two items of quantity 1
                // whose children total 3 give 5.
                var childrenCount = Event.Items.Sum(i => i.Quantity);
                if (Event.EventType == nameof(EventTypes.Disaggregation))
                {
                    childrenCount += Event.Items.SelectMany(i => i.AggregatedChildren).Sum(i => i.Quantity);
                }
                return childrenCount;
            }
        }

        /// <summary>
        /// The icon follows ScanMode, which is set on this item and never read from Event.
        /// </summary>
        public ImageSource Icon => CachedImageSource.GetCachedImageSource(ScanModeImages.ScanModeIcon(ScanMode));

        /// <summary>
        /// Any state not listed here, including numbers with no enum member, gets the ban icon.
        /// </summary>
        public string SyncIcon => SyncState switch
        {
            SynchronizationState.Synchronized => "fas-cloud-upload-alt",
            SynchronizationState.NotYetSynchronized => "far-clock",
            SynchronizationState.Recall => "fas-redo-alt",
            SynchronizationState.Draft => "fas-pen",
            _ => "fas-ban",
        };

        public Color SyncIconColor => SyncState switch
        {
            SynchronizationState.Synchronized => SuccessIconColor,
            SynchronizationState.NotYetSynchronized => WarnIconColor,
            SynchronizationState.Recall => Color.Red,
            SynchronizationState.Draft => Color.Black,
            _ => Color.Black
        };

        /// <summary>
        /// Unlisted states read as not yet synchronized, although SyncIcon shows the ban icon and
        /// SyncIconColor shows black for them.
        /// </summary>
        public string SyncStatusText => SyncState switch
        {
            SynchronizationState.Synchronized => Resources.EventDetail_EventsSynchronization_Synchronized,
            SynchronizationState.NotYetSynchronized => Resources.EventDetail_EventsSynchronization_NotYetSynchronized,
            SynchronizationState.Recall => Resources.EventDetail_EventsSynchronization_Recalled,
            SynchronizationState.Draft => Resources.template_draft,
            _ => Resources.EventDetail_EventsSynchronization_NotYetSynchronized
        };

        public string TransmissionStatusIcon => ToIcon(TransmissionStatus?.Status);

        public static string ToIcon(int? status)
        {
            // A null status skips parsing and goes straight to the stop-circle name. Because the
            // number is parsed as text, a value with no named member still parses and lands on the
            // default arm.
            if (status.HasValue && Enum.TryParse(status.ToString(), out BriveriaTransmissionStatus statusEnum))
            {
                return statusEnum switch
                {
                    BriveriaTransmissionStatus.Success => "fas-check",
                    BriveriaTransmissionStatus.Recalled
                    or BriveriaTransmissionStatus.RecalledWithWarning
                    or BriveriaTransmissionStatus.RecallInProgress
                    or BriveriaTransmissionStatus.RecallFailed => "fas-redo-alt",
                    BriveriaTransmissionStatus.SuccessWithWarning => "fas-check",
                    BriveriaTransmissionStatus.TransmissionInProgress => "far-clock",
                    BriveriaTransmissionStatus.Initializing
                    or BriveriaTransmissionStatus.WaitingForDispatch => "far-clock",
                    BriveriaTransmissionStatus.UserActionRequired
                    or BriveriaTransmissionStatus.Incomplete
                    or BriveriaTransmissionStatus.PendingForApproval => "fas-question-circle",
                    BriveriaTransmissionStatus.Error
                    or BriveriaTransmissionStatus.RejectedWithoutAck
                    or BriveriaTransmissionStatus.Rejected
                    or BriveriaTransmissionStatus.UnableToReachEndpoint
                    or BriveriaTransmissionStatus.RecallRejected
                    or BriveriaTransmissionStatus.AuthorizationMissing => "fas-times",
                    BriveriaTransmissionStatus.NotRelevantForTPD
                    or BriveriaTransmissionStatus.Undefined => "far-stop-circle",
                    _ => "far-stop-circle",
                };
            }

            return "far-stop-circle";
        }

        public string TransmissionStatusText
        {
            get
            {
                // Unlike ToIcon, this casts directly and turns a null status into 0, so it shows
                // the text of whichever listed member equals 0, or the Initializing text if none
                // does. UnableToReachEndpoint, RecallRejected, AuthorizationMissing and Undefined
                // also have no arm and fall to Initializing.
                var statusEnum = (BriveriaTransmissionStatus)(TransmissionStatus?.Status).GetValueOrDefault();
                return statusEnum switch
                {
                    BriveriaTransmissionStatus.Success => Resources.TransmissionStatusSuccess,
                    BriveriaTransmissionStatus.Recalled => Resources.TransmissionResponseStatusRecalled,
                    BriveriaTransmissionStatus.RecalledWithWarning => Resources.TransmissionStatusRecallWithWarning,
                    BriveriaTransmissionStatus.RecallInProgress => Resources.TransmissionStatusRecallInProgress,
                    BriveriaTransmissionStatus.RecallFailed => Resources.TransmissionStatusRecallFailed,
                    BriveriaTransmissionStatus.SuccessWithWarning => Resources.TransmissionStatusSuccessWithWarning,
                    BriveriaTransmissionStatus.TransmissionInProgress => Resources.TransmissionStatusTransmissionInProgress,
                    BriveriaTransmissionStatus.Initializing => Resources.TransmissionStatusInitializing,
                    BriveriaTransmissionStatus.WaitingForDispatch => Resources.TransmissionStatusWaitingForDispatch,
                    BriveriaTransmissionStatus.UserActionRequired => Resources.TransmissionStatusUserActionRequired,
                    BriveriaTransmissionStatus.Incomplete => Resources.TransmissionStatusIncomplete,
                    BriveriaTransmissionStatus.PendingForApproval => Resources.TransmissionStatusPendingForApproval,
                    BriveriaTransmissionStatus.Error => Resources.TransmissionStatusError,
                    BriveriaTransmissionStatus.RejectedWithoutAck => Resources.TransmissionStatusRejectedWithoutAck,
                    BriveriaTransmissionStatus.Rejected => Resources.TransmissionStatusRejected,
                    BriveriaTransmissionStatus.NotRelevantForTPD => Resources.TransmissionStatusNotRelevantForTPD,
                    _ => Resources.TransmissionStatusInitializing,
                };
            }
        }

        public Color TransmissionStatusIconColor => GetStatusColor(TransmissionStatus?.Status);

        /// <summary>
        /// Success and Recalled give SuccessIconColor, the warning and waiting-for-user states give
        /// WarnIconColor, the in-progress states and Initializing give DarkIconColor,
        /// WaitingForDispatch gives BlueIconColor, and failures, NotRelevantForTPD and Undefined
        /// give DangerIconColor. A null status or a number in none of these groups also returns
        /// BlueIconColor.
        /// </summary>
        static public Color GetStatusColor(int? status)
        {
            if (status.HasValue)
            {
                BriveriaTransmissionStatus statusType = (BriveriaTransmissionStatus)status.Value;
                if (statusType == BriveriaTransmissionStatus.Success || statusType == BriveriaTransmissionStatus.Recalled)
                    return SuccessIconColor;
                else if (statusType == BriveriaTransmissionStatus.SuccessWithWarning ||
                    statusType == BriveriaTransmissionStatus.RecalledWithWarning ||
                    statusType == BriveriaTransmissionStatus.UserActionRequired ||
                    statusType == BriveriaTransmissionStatus.Incomplete ||
                    statusType == BriveriaTransmissionStatus.PendingForApproval)
                    return WarnIconColor;
                else if (statusType == BriveriaTransmissionStatus.TransmissionInProgress ||
                    statusType == BriveriaTransmissionStatus.RecallInProgress ||
                    statusType == BriveriaTransmissionStatus.Initializing)
                    return DarkIconColor;
                else if (statusType == BriveriaTransmissionStatus.WaitingForDispatch)
                    return BlueIconColor;
                else if (statusType == BriveriaTransmissionStatus.Error ||
                    statusType == BriveriaTransmissionStatus.RecallFailed ||
                    statusType == BriveriaTransmissionStatus.NotRelevantForTPD ||
                    statusType == BriveriaTransmissionStatus.RejectedWithoutAck ||
                    statusType == BriveriaTransmissionStatus.Rejected ||
                    statusType == BriveriaTransmissionStatus.UnableToReachEndpoint ||
                    statusType == BriveriaTransmissionStatus.RecallRejected ||
                    statusType == BriveriaTransmissionStatus.AuthorizationMissing ||
                    statusType == BriveriaTransmissionStatus.Undefined)
                    return DangerIconColor;
            }

            return BlueIconColor;
        }

        /// <summary>
        /// Only the presence of a TransmissionStatus object is checked. One whose Status is null
        /// still shows the icon, which ToIcon maps to the stop-circle name.
        /// </summary>
        public bool DisplayTransmissionStatusIcon => TransmissionStatus != null;

        /// <summary>
        /// Unlike the other display values, this is not derived from Event and raises no change
        /// notification.
        /// </summary>
        public Color BackgroundColor { get; set; }

        public string AppLinkCallback
        {
            get
            {
                // Matches the document property named Callback in any letter case. A missing
                // document, property list or property, or a blank value, all yield an empty
                // string, never null.
                var callback = Event.Document?.Properties?.FirstOrDefault(
                    p => p.Name.Equals("Callback", StringComparison.OrdinalIgnoreCase))?.Value;

                return !string.IsNullOrWhiteSpace(callback) ? callback : string.Empty;
            }
        }
    }
}
