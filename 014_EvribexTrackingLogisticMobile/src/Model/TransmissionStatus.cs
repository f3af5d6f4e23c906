using System;

using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// This table hold information about Document and Event transmission to external system
    /// </summary>
    [Table("TransmissionStatus")]
    [Obsolete("Use Realm", true)]
    public class TransmissionStatus
    {
        /// <summary>
        /// Local auto-incremented key; the caller-provided TransmissionId and TransmissionTargetId
        /// are neither keys nor indexed.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        [MaxLength(50)]
        public string TransmissionId { get; set; } // provided by caller

        [MaxLength(50)]
        public string TransmissionTargetId { get; set; } // provided by caller

        /// <summary>
        /// DocumentId and EventId are both nullable, so a row may point at a document, an event,
        /// both or neither.
        /// </summary>
        [ForeignKey(typeof(Document))]
        public long? DocumentId { get; set; }

        [ForeignKey(typeof(Event))]
        public long? EventId { get; set; }

        public int? Status { get; set; }

        [MaxLength(255)]
        public string AcknowledgeCode { get; set; }

        public bool IsRecallable { get; set; }
        public DateTimeOffset RecordDate { get; set; } // records all updates/inserts
        public DateTimeOffset LastUpdateDate { get; set; } // updated as soon as external status feedback is propagated to central

        public DateTimeOffset LastUpdateDateOnDevice { get; set; } // updated when updated locally
    }
}
