/*
 * Describes one delivered product with its code, GTIN, package quantity, quantity, description,
 * package definitions per unit type, alternate codes, prices, currency and comment. Only the code
 * is required.
 */
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System.Runtime.Serialization;

namespace Evribex.Tracking.Repository.Transmission.Messages.Transactional
{
    [DataContract(Name = "product")]

    public class Product
    {
        [DataMember(Name = "productCode", IsRequired = true)]
        public string? ProductCode { get; set; } = null;

        [DataMember(Name = "gtin")]
        public string? Gtin { get; set; }

        /// <summary>
        /// An int here, whereas InvoiceProduct holds its package quantity as a decimal.
        /// </summary>
        [DataMember(Name = "packageQuantity")]
        public int? PackageQuantity { get; set; }

        /// <summary>
        /// Not required; an absent quantity reads as 0.
        /// </summary>
        [DataMember(Name = "quantity")]
        public decimal Quantity { get; set; }

        [DataMember(Name = "description")]
        public string? Description { get; set; }

        /// <summary>
        /// The wire name differs from the property name, so renaming the property keeps
        /// productAttributesPerUnitTypes on the wire.
        /// </summary>
        [DataMember(Name = "productAttributesPerUnitTypes")]
        public PackageDefinition[]? PackageDefinitions { get; set; }

        [DataMember(Name = "alternateProductCodes")]
        public string[]? AlternateProductCodes { get; set; }

        [DataMember(Name = "netPrice")]
        public decimal? NetPrice { get; set; }

        [DataMember(Name = "grossPrice")]
        public decimal? GrossPrice { get; set; }

        [DataMember(Name = "currency")]
        public string? Currency { get; set; } = null;

        [DataMember(Name = "comment")]
        public string? Comment { get; set; } = null;
    }
}
