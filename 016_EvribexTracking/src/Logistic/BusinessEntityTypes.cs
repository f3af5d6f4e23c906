/*
 * Byte-backed codes for the roles a business entity can take. They run from 1 to 19 with no zero,
 * so IsEnumOf rejects 0 when ValidBusinessEntityRelationType checks a value.
 */
namespace Evribex.Tracking.Logistic
{
    public enum BusinessEntityTypes : byte
    {
        TrackingLocation = 1,
        StockOwner = 2,
        DocumentLocation = 3,
        SoldTo = 4,
        Destination = 5,
        VendingMachine = 6,
        VendingMachineGroup = 7,
        Transport = 8,
        Route = 9,
        Factory = 10,
        Seller = 11,
        Buyer = 12,
        DispatchPoint = 13,
        Distribution = 14,
        SystemOwner = 15,
        CarrierTransporter = 16,
        Consignor = 17,
        Recipient = 18,
        Supplier = 19
    }
}
