/*
 * Defines a product line: code, quantity, GTIN, package quantity, alternate product codes, net and
 * gross price, currency and comment. QuantityElement is the plain subtype declared beside it, and
 * two more subtypes are registered for JSON only.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;
using Evribex.Tracking.Repository.Transmission.Attributes;

namespace Evribex.Tracking.Repository.Transmission.Interfaces.Objects
{
    [DataContract]
    [JsonPolymorphic]
    [JsonDerivedType(typeof(QuantityElementWithPackageDefinition))]
    [JsonDerivedType(typeof(QuantityElementWithTracking))]
    [JsonDerivedType(typeof(QuantityElement))]
    public abstract class QuantityElementBase
    {
        /// <summary>
        /// Both productCode and quantity are IsRequired, so DataContractSerializer rejects a line
        /// that lacks either.
        /// </summary>
        [JsonPropertyName("productCode")]
        [DataMember(Name = "productCode", IsRequired = true)]
        public string ProductCode { get; set; }

        [JsonPropertyName("quantity")]
        [DataMember(Name = "quantity", IsRequired = true)]
        public decimal Quantity { get; set; }

        [JsonPropertyName("gtin")]
        [DataMember(Name = "gtin")]
        public string Gtin { get; set; }

        [JsonPropertyName("packageQuantity")]
        [DataMember(Name = "packageQuantity")]
        public int PackageQuantity { get; set; }

        [JsonPropertyName("alternateProductCodes")]
        [DataMember(Name = "alternateProductCodes")]
        public string[] AlternateProductCodes { get; set; }

        /// <summary>
        /// Initialized to default, which for decimal? is null, so a price stays absent rather than
        /// zero unless it is supplied.
        /// </summary>
        [JsonPropertyName("netPrice")]
        [DataMember(Name = "netPrice")]
        public decimal? NetPrice { get; set; } = default;

        [JsonPropertyName("grossPrice")]
        [DataMember(Name = "grossPrice")]
        public decimal? GrossPrice { get; set; } = default;

        [JsonPropertyName("currency")]
        [DataMember(Name = "currency")]
        [MaxLength(3)]
        public string Currency { get; set; } = default;

        [JsonPropertyName("comment")]
        [DataMember(Name = "comment")]
        [MaxLength(255)]
        public string Comment { get; set; } = default;
    }

    /// <summary>
    /// Adds nothing, giving a concrete type for a line that needs no extra data.
    /// </summary>
    [DataContract]
    public class QuantityElement : QuantityElementBase
    {
    }
}
