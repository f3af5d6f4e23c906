/*
 * Byte-backed document type codes. None sits at 255 and NotApplicable at 254, while 0 is the
 * untyped shipment document. The numbers 14 through 19 are unassigned, so IsEnumOf rejects them
 * when ValidDocumentType checks a value.
 */
namespace Evribex.Tracking.Logistic
{
    public enum DocumentTypes : byte
    {
        None = 255,
        UntypedShipmentDocument = 0,
        DeliveryNote = 1,
        SalesOrder = 2,
        Invoice = 3,
        ProductionOrder = 4,
        DestructionOrder = 5,
        ReturnOrder = 6,
        SeizureDocument = 7,
        RobberyDocument = 8,
        StockTransfer = 9,
        BriveriaDocument = 10,
        SecondLayerDocument = 11,
        uTrackExternalDocument = 12,
        DispatchDocument = 13,
        GoodsReceipt = 20,
        PaymentReceipt = 21,
        DtsWayBill = 22,
        Batch = 23,
        AssignTransportUnit = 24,
        PreparedPackaging = 25,
        ReceivingProtocol = 26,
        Delivery = 27,
        NotApplicable = 254
    }
}
