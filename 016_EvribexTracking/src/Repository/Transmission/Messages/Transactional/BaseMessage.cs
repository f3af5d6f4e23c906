/*
 * Base data contract holding the transmission id, key, comment, tracking location and extra
 * properties that delivery notes, invoices, payment receipts and cancellations inherit. These
 * members carry no Order. Key and trackingLocation must be present when a message is deserialized.
 */
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Transactional
{
    [DataContract]
    public class BaseMessage
    {
        [DataMember(Name = "transmissionUid", IsRequired = false)]
        public string? TransmissionUid { get; set; }

        [DataMember(Name = "key", IsRequired = true)]
        public string? Key { get; set; }

        [DataMember(Name = "comment", IsRequired = false)]
        public string? Comment { get; set; }

        [DataMember(Name = "trackingLocation", IsRequired = true)]
        public BusinessEntity? TrackingLocation { get; set; }

        [DataMember(Name = "properties", IsRequired = false)]
        public Properties[]? Properties { get; set; }

     }
}
