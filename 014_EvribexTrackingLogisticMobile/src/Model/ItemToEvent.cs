/*
 * Join table for the many-to-many link between Event and Item, where each row pairs one EventId
 * with one ItemId.
 */
using System;

using SQLite;
using SQLiteNetExtensions.Attributes;


namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Table("ItemToEvent")]
    [Obsolete("Use Realm", true)]
    public class ItemToEvent
    {
        [ForeignKey(typeof(Event))]
        public long EventId { get; set; }

        [ForeignKey(typeof(Item))]
        public long ItemId { get; set; }
    }
}
