/*
 * Maps the EventTypeDescriptors table that describes each event type. The byte key is not
 * auto-incremented, so ids must be supplied, and LastUpdateDate is ignored and never stored.
 */
using System;

using SQLite;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Table("EventTypeDescriptors")]
    [Obsolete("Use Realm", true)]
    public class EventTypeDescriptor
    {
        [PrimaryKey]
        public byte EventTypeId { get; set; }

        [MaxLength(50)]
        public string Name { get; set; }

        [MaxLength(255)]
        public string Description { get; set; }

        public int StockQuantitiesDelta { get; set; }

        [Ignore]
        public DateTimeOffset LastUpdateDate { get; set; }

        public bool CanBeFlagged { get; set; }

        public byte ScannerArea { get; set; }
    }
}
