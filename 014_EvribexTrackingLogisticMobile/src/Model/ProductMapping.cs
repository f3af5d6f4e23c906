/*
 * Maps the ProductMappings table, which links a master product code to an alternate code for a
 * customer.
 */
using System;

using SQLite;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Table("ProductMappings")]
    [Obsolete("Use Realm", true)]
    public class ProductMapping
    {
        [PrimaryKey]
        public string ProductMappingKey
        {
            // The key is always built from the three codes, for example "M1-A1-C1", and the empty
            // setter discards any value the mapping assigns. A null code leaves an empty segment.
            get => $"{MasterProductCode}-{AlternateProductCode}-{CustomerCode}";
            set { }
        }

        [MaxLength(50), Indexed(Name = "ProductMappings_UniqueKey", Order = 1)]
        public string MasterProductCode { get; set; }

        [MaxLength(50), Indexed(Name = "ProductMappings_UniqueKey", Order = 2)]
        public string AlternateProductCode { get; set; }

        [MaxLength(50), Indexed(Name = "ProductMappings_UniqueKey", Order = 3)]
        public string CustomerCode { get; set; }

        public DateTimeOffset RecordDate { get; set; } // records all updates/inserts

        public DateTimeOffset LastUpdateDate { get; set; } // data updated at BL registration + at synchronization
    }
}
