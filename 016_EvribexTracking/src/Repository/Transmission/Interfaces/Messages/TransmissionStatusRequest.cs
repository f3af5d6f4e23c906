/*
 * Request for transmission statuses that lists events and documents and gives a
 * SinceLastUpdateDate and a TargetType. Those two are required on read. TargetType keeps the
 * capitalized key "TargetType", while the other members use camel case.
 */
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Messages
{
    [DataContract]
    public class TransmissionStatusRequest
    {
        [DataMember(Name = "events")]
        public List<Event> Events { get; set; }

        [DataMember(Name = "documents")]
        public List<Document> Documents { get; set; }

        [DataMember(Name = "sinceLastUpdateDate", IsRequired = true)]
        public DateTimeOffset SinceLastUpdateDate { get; set; }

        [DataMember(Name = "TargetType", IsRequired = true)]
        public int TargetType { get; set; }
    }
}
