/*
 * Maps one EventProperties row: the shared BaseProperty fields plus an auto-numbered key and the
 * EventId of the Event it belongs to.
 */
using System;

using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Table("EventProperties")]
    [Obsolete("Use Realm", true)]
    public class EventProperty : BaseProperty
    {
        [PrimaryKey, AutoIncrement]
        public long EventPropertyId { get; set; }

        [ForeignKey(typeof(Event))]
        public long EventId { get; set; }
    }
}
