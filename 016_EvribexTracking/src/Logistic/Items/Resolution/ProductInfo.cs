/*
 * Holds one resolved product's quantity, codes, unit type, barcode and description, plus a numeric
 * legacy id. Reference fields may be null, and the numbers default to zero.
 */
namespace Evribex.Tracking.Logistic.Items.Resolution
{
    public class ProductInfo
    {
        public decimal Quantity { get; set; }
        public string? ProductCode { get; set; }
        public string? UnitType { get; set; }
        public string? BarcodeNumber { get; set; }
        public string? BarcodeVariant { get; set; }
        public string? Description { get; set; }
        public int LegacyProductId { get; set; }
    }
}
