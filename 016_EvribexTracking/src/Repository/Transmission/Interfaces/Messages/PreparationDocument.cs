/*
 * Message for a single document, with a header, business entity relations, an event type name,
 * event flag bits and tracked items. It does not inherit TransmissionEvent and carries one
 * Document instead of a Documents array. EventType must pass ValidEventType, so null fails.
 */
using Evribex.Tracking.Repository.Transmission.Attributes;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Messages
{
    [DataContract]
    public class PreparationDocument
    {
        [DataMember(Name = "header")]
        public Header Header { get; set; }

        [DataMember(Name = "document")]
        public Document Document { get; set; }

        [DataMember(Name = "businessEntities")]
        public BusinessEntityRelation[] BusinessEntities { get; set; }

        [DataMember(Name = "eventType")]
        [ValidEventType]
        public string EventType { get; set; }

        [DataMember(Name = "eventFlags")]
        public int EventFlags { get; set; }

        [DataMember(Name = "trackedItems")]
        public ItemBase[] TrackedItems { get; set; }
    }
}
