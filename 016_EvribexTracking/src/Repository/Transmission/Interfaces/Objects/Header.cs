/*
 * Message header with a transmission id and key and value properties. MaxLength(255) makes a
 * TransmissionUid longer than 255 characters fail validation.
 */
using System.Runtime.Serialization;
using Evribex.Tracking.Repository.Transmission.Attributes;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract(Name = "Header")]
    public class Header
    {
        [DataMember(Name = "transmissionUid", Order = 1)]
        [MaxLength(255)]
        public string TransmissionUid { get; set; }

        [DataMember(Name = "properties", Order = 2)]
        public Properties[] Properties { get; set; }
    }
}
