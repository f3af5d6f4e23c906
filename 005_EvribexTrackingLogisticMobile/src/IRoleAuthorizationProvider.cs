/*
 * Lets code ask whether the device's roles permit an operation named by a MobileRoles value, and
 * pass it stored RRole records through RefreshCache.
 */
using System.Collections.Generic;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// Tells whether the device's roles allow an operation.
    /// </summary>
    public interface IRoleAuthorizationProvider
    {
        bool CheckAuthorization(MobileRoles mobileRole);

        void RefreshCache(IEnumerable<RRole> roles);
    }

    /// <summary>
    /// The roles a device can be given; named as the server names them.
    /// </summary>
    public enum MobileRoles
    {
        /// <summary>
        /// None is 0, the enum default. The other roles count up from 1 in the order listed, so
        /// ScanIn is 1 and ScanReturn is 2. Inserting a value shifts the number of every role after
        /// it.
        /// </summary>
        None = 0,
        ScanIn,
        ScanReturn,
        ReturnByDeliveryNote,
        ReturnByDeliveryNoteAtCustomer,
        PreDeterminedSalesTransport,
        PreDeterminedSalesPost,
        ScanToDirectSale,
        ScanToDirectSaleTrip,
        ScanToVendingMachineTrip,
        ScanMoveIntoTrackinglocation,
        Aggregation,
        Disaggregation,
        PartialDisaggregation,
        PalletRework,
        OpenCase,
        Destruction,
        Import,
        FinishedGoods,
        ReturnEditReDispatch,
        Inventory,
        ScanGeneric,
        CodeActivation,
        /// <summary>
        /// The Documents_ and Printing_ prefixes group roles by name only. Numbering runs on
        /// unbroken, with Documents_AddDeliveryNote at 23 and JalvevoPallet last at 32.
        /// </summary>
        Documents_AddDeliveryNote,
        Documents_AddInvoice,
        Documents_AddPaymentReceipt,
        Printing_LabelPrintSSCC,
        Printing_LabelPrintCarton,
        Printing_LabelPrintMasterCase,
        Printing_LabelReprintMasterCase,
        Printing_LabelPrintPallet,
        SSCC,
        JalvevoPallet
    }
}
