/*
 * Product record with identifiers, descriptions, customer and design market fields, and barcodes.
 */
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class ProductDefinition
    {
        public int ProductId { get; set; }
        /// <summary>
        /// Unset products read as "Unknown", while Barcodes stays null until assigned.
        /// </summary>
        public string ProductCode { get; set; } = "Unknown";
        public string Description { get; set; } = string.Empty;
        public string CustomerCode { get; set; }
        public string DesignMarketCode { get; set; }
        public string DesignMarketDescription { get; set; }
        public List<string> Barcodes { get; set; }
    }
}
