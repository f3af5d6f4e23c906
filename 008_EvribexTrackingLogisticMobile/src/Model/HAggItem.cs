/*
 * Describes one item in an aggregation: its codes, type, product details, quantity and recording
 * time.
 */
using System;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class HAggItem
    {
        public string ItemCode { get; set; }
        public string MinimalSerializedCode { get; set; }
        /// <summary>
        /// Stored as a byte, so values range from 0 to 255.
        /// </summary>
        public byte ItemTypeId { get; set; }

        public string ProductCode { get; set; }
        public string ProductUnitType { get; set; }
        public int ProductNbUnits { get; set; }
        public string ProductBarcode { get; set; }
        public string ProductBarcodeVariant { get; set; }
        public string ProductDescription { get; set; }

        public int Quantity { get; set; }
        public DateTimeOffset RecordDate { get; set; }
    }
}
