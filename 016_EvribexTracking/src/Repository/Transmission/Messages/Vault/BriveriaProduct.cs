/*
 * Describes a product with its id, code, description, GTIN, barcode variant, original design
 * market, properties and a list of attributes per unit type. It carries no serialization
 * attributes.
 */
using System.Collections.Generic;
namespace Evribex.Tracking.Repository.Transmission.Messages.Vault
{
    public class BriveriaProduct
    {
        public int ProductId { get; set; }
        public string? ProductCode { get; set; }
        public string? Description { get; set; }
        public string? Gtin { get; set; }
        public string? BarcodeVariant { get; set; }
        public string? OriginalDesignMarket { get; set; }
        public IDictionary<string, string>? Properties { get; set; }
        public IList<BriveriaProductUnit>? ProductAttributesPerUnitTypes { get; set; }
    }
}
