using System.Drawing;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// What the event detail hands to the transmission page: the event's heading and how its transmission went.
    /// </summary>
    public class HEventTransmissionDetail
    {
        public string EventTypeTranslated { get; set; }

        public string EventCreationDate { get; set; }

        public string DocumentNumber { get; set; }

        public string TransmissionStatusIcon { get; set; }

        public Color TransmissionStatusIconColor { get; set; }

        public string TransmissionStatusText { get; set; }

        public HMobileTransmissionDetail MobileTransmissionDetail { get; set; } = new HMobileTransmissionDetail();
    }
}
