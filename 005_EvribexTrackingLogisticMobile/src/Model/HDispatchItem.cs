namespace Evribex.Tracking.Logistic.Mobile.Model
{
    /// <summary>
    /// An item of a dispatch advice as the server sends it.
    /// </summary>
    public class HDispatchItem
    {
        public string ItemCode { get; set; }
        public string MinimalSerializedCode { get; set; }
        public byte ItemTypeId { get; set; }
        public string ProductCode { get; set; }
        public string ProductUnitType { get; set; }
        public int ProductNbUnits { get; set; }
        public string ProductBarcode { get; set; }
        public string ProductBarcodeVariant { get; set; }
        public string ProductDescription { get; set; }
        public int Quantity { get; set; }
    }
}
