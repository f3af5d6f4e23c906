/*
 * Counts units of a product without individual codes: product code, quantity, unit type, GTIN and
 * package quantity.
 */
using System;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    public class ItemQuantity : ItemBase
    {
        [JsonPropertyName("productCode")]
        [DataMember(Name = "productCode")]
        public string ProductCode { get; set; }

        /// <summary>
        /// IsRequired makes DataContractSerializer reject input that lacks quantity, and decimal
        /// keeps fractional amounts exact.
        /// </summary>
        [JsonPropertyName("quantity")]
        [DataMember(Name = "quantity", IsRequired = true)]
        public Decimal Quantity { get; set; }

        [JsonPropertyName("unitType")]
        [DataMember(Name = "unitType")]
        public string UnitType { get; set; }

        [JsonPropertyName("gtin")]
        [DataMember(Name = "gtin")]
        public string Gtin { get; set; }

        /// <summary>
        /// Decimal here, while QuantityElementBase declares its packageQuantity as int.
        /// </summary>
        [JsonPropertyName("packageQuantity")]
        [DataMember(Name = "packageQuantity")]
        public Decimal PackageQuantity { get; set; }
    }
}
