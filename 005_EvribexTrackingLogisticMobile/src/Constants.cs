namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Unit type names and document property keys the app recognizes.
    /// </summary>
    public static class Constants
    {
        public static readonly string[] UnitTypesConsideredAsPallet = { "Pallet", "Pallets", "Palette" };
        public static readonly string[] UnitTypesConsideredAsShippingCase = { "Shipping Case", "Case", "Cases", "Master Case", "MasterCase", "Carton" };
        public static readonly string[] UnitTypesConsideredAsBundle = { "Bundle", "Bundles", "Outer", "Multi Bundle" };
        public static readonly string[] UnitTypesConsideredAsPack = { "Pack", "Packs", "Packet", "Unit" };

        /// <summary>
        /// Product ids that stand for no single product (a pallet of mixed products).
        /// </summary>
        public static readonly int[] MixedProductIds = { 0, -2 };

        public static readonly string[] TransportModeKeys = TransmissionConstants.TransportModeKeys;
        public static readonly string[] TransportVehicleKeys = TransmissionConstants.TransportVehicleKeys;
        public static readonly string[] DeliveryNoteLogisticOperatorTrackingNumberPropertyKeys = TransmissionConstants.PostalOperatorKeys;
        public static readonly string[] InvoiceFirstSaleInEuPropertyKeys = { "urn:evribex:tpd:first_sale_eu", "first_sale_in_eu", "firstsaleineu" };

        /// <summary>
        /// Document properties that the document's own fields carry; they are not sent again as plain properties.
        /// </summary>
        public static readonly string[] DeliveryNoteReservedPropNames = Join(TransportModeKeys, TransportVehicleKeys, DeliveryNoteLogisticOperatorTrackingNumberPropertyKeys);
        public static readonly string[] InvoiceReservedPropNames = Join(InvoiceFirstSaleInEuPropertyKeys, TransmissionConstants.InvoiceSellerKeys,
            TransmissionConstants.InvoiceBuyerKeys, TransmissionConstants.InvoiceNetKeys, TransmissionConstants.InvoiceCurrencyKeys);
        public static readonly string[] PaymentReceiptReservedPropNames = Join(TransmissionConstants.PaymentPayerKeys, TransmissionConstants.PaymentRecipientKeys);

        private static string[] Join(params string[][] keys) => System.Linq.Enumerable.ToArray(System.Linq.Enumerable.SelectMany(keys, k => k));
    }
}
