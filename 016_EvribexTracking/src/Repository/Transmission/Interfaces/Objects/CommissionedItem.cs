/*
 * Adds a product code, production time and unit type to a scanned-code item.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract(Name = "CommissionedItem")]
    public class CommissionedItem : CodeItem
    {
        [JsonPropertyName("productCode")]
        [DataMember(Name = "productCode", Order = 2)]
        public string ProductCode { get; set; }

        [JsonPropertyName("productionDateTime")]
        [DataMember(Name = "productionDateTime", Order = 3, IsRequired = true)]
        public DateTimeOffset ProductionDateTime { get; set; }

        [JsonPropertyName("unitType")]
        [DataMember(Name = "unitType", Order = 4, IsRequired = false)]
        public string UnitType { get; set; }
    }
}
