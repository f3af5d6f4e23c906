/*
 * Extends the full business entity with sync bookkeeping: flags, last update time, a deletion
 * mark, a byte type id, a numeric id and a tags string.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract(Name = "MobileBusinessEntity")]
    public class MobileBusinessEntity : BusinessEntity
    {
        /// <summary>
        /// Orders 17 to 22 continue after BusinessEntity's 16, so these members follow the
        /// inherited ones in data-contract output.
        /// </summary>
        [DataMember(Name = "flags", Order = 17)]
        [JsonPropertyName("flags")]
        public Int32 Flags { get; set; }

        [DataMember(Name = "lastUpdateDate", Order = 18)]
        [JsonPropertyName("lastUpdateDate")]
        public DateTimeOffset LastUpdateDate { get; set; }

        [DataMember(Name = "isDeleted", Order = 19)]
        [JsonPropertyName("isDeleted")]
        public bool IsDeleted { get; set; }

        /// <summary>
        /// A Byte, so the type id ranges from 0 to 255.
        /// </summary>
        [DataMember(Name = "businessEntityTypeId", Order = 20)]
        [JsonPropertyName("businessEntityTypeId")]
        public Byte BusinessEntityTypeId { get; set; }

        [DataMember(Name = "id", Order = 21)]
        [JsonPropertyName("id")]
        public int Id { get; set; }

        [DataMember(Name = "tags", Order = 22)]
        [JsonPropertyName("tags")]
        public string Tags { get; set; }
    }
}
