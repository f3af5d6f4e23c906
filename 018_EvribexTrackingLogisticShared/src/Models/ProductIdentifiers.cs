/*
 * Product identifiers taken from a parsed code: product code, barcode, barcode variant and unit
 * type.
 */
namespace Evribex.Tracking.Logistic.Shared.Models
{
    public class ProductIdentifiers
    {
        public string ProductCode { get; set; }

        public string Barcode { get; set; }

        public string BarcodeVariant { get; set; }

        public string UnitType { get; set; }
    }
}
