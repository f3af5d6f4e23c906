/*
 * Maps the Products table and gives each product a display text. Equality prefers the numeric
 * ProductId and falls back to ProductCode. It is marked obsolete as an error, so non-obsolete code
 * that references it does not compile.
 */
using System;
using SQLite; 
namespace Evribex.Tracking.Logistic.Mobile.Model
{
    [Table("Products")]
    [Obsolete("RProduct", true)]
    public class Product : IEquatable<Product>
    {
        [PrimaryKey]
        public int ProductId { get; set; }

        /// <summary>
        /// ProductCode, BarcodeNumber, BarcodeVariant, CustomerCode and ValidFromDate share one
        /// named index, ordered by their Order values 1 to 5.
        /// </summary>
        [MaxLength(50), Indexed(Name = "Products_UniqueKey", Order = 1)]
        public string ProductCode { get; set; }

        [MaxLength(255)]
        public string Description { get; set; }

        [MaxLength(50)]
        public string UnitTypeName { get; set; }

        [MaxLength(500), Indexed(Name = "Products_UniqueKey", Order = 2)]
        public string BarcodeNumber { get; set; }

        [MaxLength(2), Indexed(Name = "Products_UniqueKey", Order = 3)]
        public string BarcodeVariant { get; set; }

        public int NbUnits { get; set; }

        [MaxLength(50), Indexed(Name = "Products_UniqueKey", Order = 4)]
        public string CustomerCode { get; set; }
        [MaxLength(50)]
        public string SystemOrigin { get; set; }

        [MaxLength(50)]
        public string DesignMarketCode { get; set; }

        [MaxLength(255)]
        public string DesignMarketDescription { get; set; }

        [Indexed(Name = "Products_UniqueKey", Order = 5)]
        public DateTime ValidFromDate { get; set; }

        public bool IsDeleted { get; set; }

        public DateTimeOffset RecordDate { get; set; } // records all updates/inserts

        public DateTimeOffset LastUpdateDate { get; set; } // data updated at BL registration + at synchronization

        #region Helper properties

        [Ignore]
        public string ProductDescription
        {
            // Falls back in this order: code and description, code alone, description alone, then
            // a fixed text. Code "A1" with description "Box" gives "A1 -  Box".
            get
            {
                if (!string.IsNullOrEmpty(ProductCode))
                {
                    if (!string.IsNullOrEmpty(Description))
                        return $"{ProductCode} -  {Description}";

                    return ProductCode;
                }

                if (!string.IsNullOrEmpty(Description))
                    return Description;

                return "Product not defined";

            }
        }

        #endregion

        public override string ToString()
        {
            return ProductDescription;
        }
        public bool Equals(Product other)
        {
            // A nonzero ProductId on this instance decides equality by id alone, and the
            // ProductCode values are compared only when it is 0.
            if (ProductId != 0) //Just double checking on ProductId in case it's used at one day
                return other.ProductId.Equals(ProductId);

            return other.ProductCode.Equals(ProductCode);
        }

        public override int GetHashCode()
        {
            // Mirrors Equals by hashing the id when it is nonzero and the code otherwise.
            if (ProductId != 0)
                return ProductId.GetHashCode();

            return ProductCode.GetHashCode();
        }
    }
}
