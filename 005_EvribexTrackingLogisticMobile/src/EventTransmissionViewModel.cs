/*
 * Exposes one event transmission's details as read-only properties for a page, all read from a
 * single held HEventTransmissionDetail. The constructor installs a default detail, and Initialize
 * swaps in the real one. Each property is computed on every read, so it shows whichever detail is
 * held at that moment. The acknowledgment icon and color come from EventItem helpers, which
 * receive the status as an int.
 */
using Evribex.Tracking.Logistic.Mobile.Model;
using Microsoft.Extensions.Logging;
using System.Drawing;
using Evribex.Tracking.Logistic.Mobile.UI;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class EventTransmissionViewModel : BasePageViewModel
    {
        HEventTransmissionDetail transmissionDetail;

        public EventTransmissionViewModel(ILogger<EventTransmissionViewModel> logger) : base(logger)
        {
            transmissionDetail = new HEventTransmissionDetail();
        }

        /// <summary>
        /// Only replaces the held detail; this method raises no property-change notification
        /// itself.
        /// </summary>
        public void Initialize(HEventTransmissionDetail transmissionDetail)
        {
            this.transmissionDetail = transmissionDetail;
        }
        public string EventTypeTranslated => transmissionDetail.EventTypeTranslated;

        public string EventCreationDate => transmissionDetail.EventCreationDate;

        public string DocumentNumber => transmissionDetail.DocumentNumber;
        public string TransmissionStatusIcon => transmissionDetail.TransmissionStatusIcon;

        public Color TransmissionStatusIconColor => transmissionDetail.TransmissionStatusIconColor;

        public string TransmissionStatusText => transmissionDetail.TransmissionStatusText;

        /// <summary>
        /// The icon is shown only when the icon string is neither null nor empty.
        /// </summary>
        public bool DisplayTransmissionStatusIcon => !string.IsNullOrEmpty(transmissionDetail.TransmissionStatusIcon);

        /// <summary>
        /// A null response message becomes an empty string so bindings never receive null.
        /// </summary>
        public string TransmissionResponse => transmissionDetail.MobileTransmissionDetail.ResponseMessage ?? string.Empty;


        /// <summary>
        /// A null acknowledgment status is shown as "N/A".
        /// </summary>
        public string AcknowledgementStatus => transmissionDetail.MobileTransmissionDetail.AcknowledgmentStatus ?? "N/A";

        public string AcknowledgmentStatusIcon => EventItem.ToIcon((int)transmissionDetail.MobileTransmissionDetail.AcknowledgmentTransmissionStatus);
        /// <summary>
        /// The acknowledgment block is hidden only for NOT_ACKNOWLEDGED; every other status shows
        /// it.
        /// </summary>
        public bool DisplayAcknowledgmentStatus => transmissionDetail.MobileTransmissionDetail.AcknowledgmentTransmissionStatus != TransmissionStatusDescription.NOT_ACKNOWLEDGED;

        public Color AcknowledgmentStatusIconColor => EventItem.GetStatusColor((int)transmissionDetail.MobileTransmissionDetail.AcknowledgmentTransmissionStatus);
    }
}
