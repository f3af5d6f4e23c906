/*
 * Lists the kinds of event the logistic code records.
 */
namespace Evribex.Tracking.Logistic
{
    /// <summary>
    /// Event types; stored and sent by name, parsed ignoring case.
    /// </summary>
    public enum EventTypes
    {
        /// <summary>
        /// Values are implicit, so each member's number is its position: Unknown is 0, the default
        /// of an unset field, and inserting a member renumbers every later one.
        /// </summary>
        Unknown,
        NotApplicable,
        Generic,
        Aggregation,
        Disaggregation,
        Open,
        Destruction,
        PostalConsignment,
        Shipment,
        Return,
        Inventory,
        Seizure,
        Stolen,
        Receipt,
        Burning,
        StockAdd,
        StockRemove,
        DirectSale,
        DirectSaleTrip,
        Transloading,
        VendingMachineTrip,
        TransloadingByDeliveryNote,
        ReturnByDeliveryNote,
        DispatchAdvice,
        MarkingCode,
        CodeActivation,
        FinishedGoods,
        ItemsProductionNotificationEvent,
        ProductionVerificationEvent
    }
}
