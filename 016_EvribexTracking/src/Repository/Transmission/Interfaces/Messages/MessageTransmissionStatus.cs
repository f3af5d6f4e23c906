/*
 * Data contract for the status of a transmission, identified by TransmissionId and
 * TransmissionTargetId. Both dates, both ids, ResponseStatus and Status are required on read. The
 * document and event ids, the response and request texts and the acknowledgement fields are
 * optional.
 */
using System;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Messages
{
    [DataContract]
    public class MessageTransmissionStatus
    {
        [DataMember(Name = "RecordDate", IsRequired = true)]
        public DateTimeOffset RecordDate { get; set; }

        [DataMember(Name = "LastUpdateDate", IsRequired = true)]
        public DateTimeOffset LastUpdateDate { get; set; }

        [DataMember(Name = "TransmissionId", IsRequired = true)]
        public Guid TransmissionId { get; set; }

        [DataMember(Name = "TransmissionTargetId", IsRequired = true)]
        public Guid TransmissionTargetId { get; set; }

        /// <summary>
        /// DetailedStatus has no DataMember attribute, so a data contract serializer neither writes
        /// nor reads it; it is set only in code.
        /// </summary>
        public short DetailedStatus { get; set; }

        /// <summary>
        /// DocumentId and EventId are both nullable, so a status may refer to either, both or
        /// neither.
        /// </summary>
        [DataMember(Name = "DocumentId", IsRequired = false)]
        public long? DocumentId { get; set; }

        [DataMember(Name = "EventId", IsRequired = false)]
        public long? EventId { get; set; }

        [DataMember(Name = "ResponseStatus", IsRequired = true)]
        public int ResponseStatus { get; set; }

        [DataMember(Name = "Status", IsRequired = true)]
        public int Status { get; set; }

        [DataMember(Name = "ResponseMessage", IsRequired = false)]
        public string ResponseMessage { get; set; }

        [DataMember(Name = "ExternalMessageStatus", IsRequired = false)]
        public int? ExternalMessageStatus { get; set; }

        [DataMember(Name = "AcknowledgeCode", IsRequired = false)]
        public string AcknowledgeCode { get; set; }

        [DataMember(Name = "AcknowledgeStatus", IsRequired = false)]
        public string AcknowledgeStatus { get; set; }

        [DataMember(Name = "RequestMessage", IsRequired = false)]
        public string RequestMessage { get; set; }

        [DataMember(Name = "EventUid", IsRequired = false)]
        public string EventUid { get; set; }

        /// <summary>
        /// Nullable, so an unknown answer stays distinct from false.
        /// </summary>
        [DataMember(Name = "IsRecallable", IsRequired = false)]
        public bool? IsRecallable { get; set; }
    }
}
