/*
 * Maps the Events table of the local SQLite store: one scanned or recorded event with its
 * position, sync fields and user. It links to a Document, to many Items through the ItemToEvent
 * join table, and to its own EventProperty rows. It is marked obsolete as an error, so
 * non-obsolete code that references it does not compile.
 */
using System;
using System.Collections.Generic;

using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /* Business table. */
    [Table("Events")]
    [Obsolete("Use Realm", true)]
    public class Event
    {
        [PrimaryKey, AutoIncrement]
        public long Id { get; set; }

        [ForeignKey(typeof(Document))]
        public long? DocumentId { get; set; }

        [MaxLength(40), Indexed]
        public string EventUid { get; set; }

        [MaxLength(50)]
        public string EventType { get; set; }

        /// <summary>
        /// Computed from EventType on each read and not stored as a column.
        /// </summary>
        [Ignore]
        public bool IsInternal => Helper.IsInternalEvent(EventType);

        public DateTimeOffset EventDateTimeUtc { get; set; } // Used during sync

        public DateTimeOffset? LastUpdateDate { get; set; }

        public byte SyncState { get; set; }

        /// <summary>
        /// This field tells if it has read all values.
        /// </summary>
        public int Flags { get; set; }

        /// <summary>
        /// Ignored by the table mapping, so it holds a value only in memory.
        /// </summary>
        [Ignore]
        public long ServerEventId { get; set; } // Used during sync.

        public double? Latitude { get; set; }

        public double? Longitude { get; set; }

        public float? Accuracy { get; set; }

        [ForeignKey(typeof(User))]
        public int? UserId { get; set; } // set by synchro to keep user Id

        /// <summary>
        /// Cascade all makes the extension methods read, insert and delete linked items together
        /// with the event.
        /// </summary>
        [ManyToMany(typeof(ItemToEvent), CascadeOperations = CascadeOperation.All)]
        public List<Item> Items { get; set; } = new();

        [ManyToOne]
        public Document Document { get; set; }

        // Propriétés génériques (EventProperties)
        public int? DeviceId { get; set; }

        public int? ExternalSystemId { get; set; }

        [OneToMany(CascadeOperations = CascadeOperation.All)]
        public virtual List<EventProperty> EventProperties { get; set; }

        public override string ToString()
        {
            // A null DocumentId prints as 0.
            return
                $"Id: {Id} # DocumentId: {DocumentId ?? 0} # EventUid: {EventUid} # EventType: {EventType} # IsInternal: {IsInternal}";
        }
    }
}
