/*
 * Describes a product in one unit type, with its barcode and unit count.
 */
namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class ProductInfo
    {
        /// <summary>
        /// The name and nameLocalized arguments fill UnitTypeName and UnitTypeNameLocalized.
        /// ProductDescription and BarcodeVariant are not set here, so they stay null until
        /// assigned.
        /// </summary>
        public ProductInfo(string productCode, string name, string nameLocalized, string barcode, int nbUnits)
        {
            ProductCode = productCode;
            UnitTypeName = name;
            UnitTypeNameLocalized = nameLocalized;
            NbUnits = nbUnits;
            Barcode = barcode;
        }

        public string ProductCode { get; set; }
        public string ProductDescription { get; set; }

        public string UnitTypeName { get; set; }
        public string UnitTypeNameLocalized { get; set; }
        public string Barcode { get; set; }
        public string BarcodeVariant { get; set; }
        public int NbUnits { get; set; }
    }
}
