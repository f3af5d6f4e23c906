/*
 * Row of the BlackListedItems table: an item code, indexed for lookup by code, with its reason,
 * flag bits and record time, keyed by Id.
 */
using System;
using SQLite;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    [TableAttribute("BlackListedItems")]
    public class BlackListedItem {
        [PrimaryKey]
        public long Id { get; set; }

        [Indexed]
        public string ItemCode { get; set; }

        public string Reason { get; set; }

        public int Flags { get; set; }

        public DateTimeOffset RecordDate { get; set; }
    }
}
