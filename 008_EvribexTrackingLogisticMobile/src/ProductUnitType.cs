/*
 * Identifies a product unit by product code and unit type name, the two values that Equals and
 * GetHashCode both use. The other properties carry display data, with defaults for a product that
 * has not been resolved.
 */
using System;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class ProductUnitType : IEquatable<ProductUnitType>
    {
        public string ProductCode { get; set; } = "Unknown";
        public string ProductCodeDisplay { get; set; } = Resources.ItemResolver_UnknowProductCode;
        public string ProductDescription { get; set; } = string.Empty;
        public string UnitTypeName { get; set; } = "Undefined";
        public string BarcodeNumber { get; set; } = string.Empty;
        public int ProductNbUnits { get; set; }

        public bool Equals(ProductUnitType other) => 
            other.ProductCode.Equals(ProductCode) && other.UnitTypeName.Equals(UnitTypeName);

        public override int GetHashCode()
        {
            var hashuc = UnitTypeName == null ? 0 : UnitTypeName.GetHashCode();
            var hashpc = ProductCode == null ? 0 : ProductCode.GetHashCode();
            
            // XOR keeps equal instances on equal hashes; swapping the two strings gives the same
            // hash, which only adds collisions.
            return hashpc ^ hashuc;
        }
    }
}
