/*
 * Abstract base for transmitted events, holding the header, event, documents, business entity
 * relations and flags. EventFlags holds EventFlags bits as an int, so ProductTrack together with
 * CompletedByUser is sent as 1024 + 4 = 1028.
 */
using System.Runtime.Serialization;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Messages
{
    [DataContract]
    public abstract class TransmissionEvent
    {
        [DataMember(Name = "header")]
        public Header Header { get; set; }

        [DataMember(Name = "event")]
        public Event Event { get; set; }

        [DataMember(Name = "documents")]
        public DocumentBase[] Documents { get; set; }

        [DataMember(Name = "businessEntities")]
        public BusinessEntityRelation[] BusinessEntities { get; set; }

        /// <summary>
        /// Use EventFlags.
        /// </summary>
        [DataMember(Name = "eventFlags")]
        public int EventFlags { get; set; }
   }
}
