/*
 * Ordered and tracked quantity of one product within one document. The unique index over
 * DocumentId and ProductCode allows one row per product per document, so a second insert for the
 * same pair fails with a constraint error.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Obsolete("Use Realm", true)]
    [TableAttribute("DocumentQuantities")]
    public class DocumentQuantity {
        [PrimaryKey]
        [AutoIncrement]
        public long Id { get; set; }

        [ForeignKey(typeof(Document))]
        [Indexed(Name = "DocumentQuantity_UniqueKey", Order = 1, Unique = true)]
        public long DocumentId { get; set; }

        public double OrderedQuantity { get; set; }

        public double TrackedQuantity { get; set; }

        [MaxLength(50)]
        [Indexed(Name = "DocumentQuantity_UniqueKey", Order = 2, Unique = true)]
        public string ProductCode { get; set; }

        [ManyToOne]
        public Document Document { get; set; }
    }
}
