/*
 * Describes one unit type of a product with its barcode, unit type id and name, and unit count.
 */
namespace Evribex.Tracking.Repository.Transmission.Messages.Vault
{
    public class BriveriaProductUnit
    {
        public string? BarcodeNumber { get; set; }
        public string? BarcodeVariant { get; set; }
        public short UnitTypeId { get; set; }
        public string? UnitType { get; set; }
        public int? NbUnits { get; set; }
    }
}
