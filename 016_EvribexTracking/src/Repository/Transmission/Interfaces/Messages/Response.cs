/*
 * Reply contract giving the transmission id, internal id and status as plain strings, plus a list
 * of TransmissionResult messages. Every member is optional when read.
 */
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Messages
{
    [DataContract(Name = "Response")]
    public class Response
    {
        [DataMember(Name = "transmissionUid")]
        public string TransmissionUid { get; set; }

        [DataMember(Name = "internalUid")]
        public string InternalUid { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "messages")]
        public TransmissionResult[] Messages { get; set; }
    }
}
