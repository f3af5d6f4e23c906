/*
 * Input for resolving a scanned item. It holds the code, its transmission type and optional
 * product details.
 */
using Evribex.Tracking.Logistic.Shared.Enums;

namespace Evribex.Tracking.Logistic.Shared.Models
{
    public class ItemResolutionRequest
    {
        /// <summary>
        /// Only the code and type are set here. The other fields start null or false, so
        /// ContainsProductInfo reports false until Barcode or a real ProductCode is assigned.
        /// </summary>
        public ItemResolutionRequest(
            string itemCode, 
            TransmissionItemType itemType)
        {
            ItemCode = itemCode;
            ItemType = itemType;
        }

        public TransmissionItemType ItemType { get; set; }

        public string ItemCode { get; set; }

        public decimal? ScannedQuantity { get; set; }

        public string ProductCode { get; set; }

        public string UnitType { get; set; }

        public bool AggregationParent { get; set; }

        public string Barcode { get; set; }

        public string BarcodeVariant { get; set; }
    }
}
