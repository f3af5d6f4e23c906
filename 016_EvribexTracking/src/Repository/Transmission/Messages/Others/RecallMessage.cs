/*
 * Requests recall of an earlier transmission by message type, acknowledgment code, submitting
 * entity and a numeric reason type, with an optional uid, reason text and comment. The Obsolete
 * mark has no error flag, so existing callers still compile with a warning.
 */
using System;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Others
{
    [DataContract]
    [Obsolete("Uses the RecallMessage as paramenter. The new sigature only requires the TransmissionId.")]
    public class RecallMessage
    {
        [DataMember(Name = "transmissionUid", IsRequired = false)]
        public string TransmissionUid { get; set; }

        /// <summary>
        /// Members marked IsRequired make DataContractSerializer reject input that lacks any of
        /// them.
        /// </summary>
        [DataMember(Name = "messageType", IsRequired = true)]
        public string MessageType { get; set; }

        [DataMember(Name = "acknowledgmentCode", IsRequired = true)]
        public string AcknowledgmentCode { get; set; }

        [DataMember(Name = "submittingEntity", IsRequired = true)]
        public string SubmittingEntity { get; set; }

        [DataMember(Name = "recallReasonType", IsRequired = true)]
        public int RecallReasonType { get; set; }

        [DataMember(Name = "recallReason", IsRequired = false)]
        public string RecallReason { get; set; }

        [DataMember(Name = "comment", IsRequired = false)]
        public string Comment { get; set; }
    }
}
