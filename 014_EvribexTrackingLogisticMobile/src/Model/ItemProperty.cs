/*
 * Maps one ItemProperties row: the shared BaseProperty fields plus an auto-numbered key and the
 * ItemId of the Item it belongs to.
 */
using System;

using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Table("ItemProperties")]
    [Obsolete("Use Realm", true)]
    public class ItemProperty : BaseProperty
    {
        [PrimaryKey, AutoIncrement]
        public long ItemPropertyId { get; set; }

        [ForeignKey(typeof(Item))]
        public long ItemId { get; set; }
    }
}
