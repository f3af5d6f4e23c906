/*
 * Groups the alternative key spellings accepted for each transmission field, with one string array
 * per field and one single key for production orders. Spellings mix urn forms with colons, urn
 * forms with underscores and short plain names, so one field can be written several ways. The
 * arrays only hold the strings; no matching happens here.
 */
namespace Evribex.Tracking.Logistic;

public static class TransmissionConstants
{
    /// <summary>
    /// Ends with "transportidentifier", the lowercase form of TransportInformation's
    /// transportIdentifier member, and has no colon urn form, unlike the mode keys below.
    /// </summary>
    public static readonly string[] TransportVehicleKeys = ["urn_evribex_tpd_transport_vehicle", "transport:vehicle", "transport_vehicle", "tvehicle", "vehicle", "transportidentifier"];
    public static readonly string[] TransportModeKeys = ["urn:evribex:tpd:transport_mode", "urn_evribex_tpd_transport_mode", "transport:mode", "transport_mode", "tmode", "transportmode"];
    public static readonly string[] IndividualTransportUnitCodeKeys = ["tcont2", "individualtransportunitcode"];
    /// <summary>
    /// Mixes a camelCase entry, equal to TransportInformation's tracking number data member name,
    /// with a snake_case one.
    /// </summary>
    public static readonly string[] PostalOperatorKeys = ["logisticOperatorTrackingNumber", "postal_operator"];
    public static readonly string[] CommentKeys = ["urn:evribex:tpd:comments", "comments", "comment"];

    public static readonly string[] EmcsKeys = ["urn:evribex:tpd:emcs", "emcs"];
    public static readonly string[] SaadKeys = ["urn:evribex:tpd:saad", "saad"];
    public static readonly string[] MrnKeys = ["urn:evribex:tpd:mrn", "mrn"];
    public static readonly string[] AsnKeys = ["urn:evribex:tpd:asn", "asn"];
    public static readonly string[] HousewayKeys = ["urn:evribex:tpd:houseway", "houseway"];

    /// <summary>
    /// Lists each numbered reason key before its unnumbered twin, in both the short and the long
    /// word forms.
    /// </summary>
    public static readonly string[] DeactReasonKeys = ["urn:evribex:tpd:deact_reason1", "urn:evribex:tpd:deact_reason", "urn:evribex:tpd:deactivation_reason1", "urn:evribex:tpd:deactivation_reason", "deact_reason1", "deact_reason"];

    public static readonly string[] InvoiceSellerKeys = ["invoice_seller", "invoiceseller", "seller"];
    public static readonly string[] InvoiceBuyerKeys = ["invoice_buyer2", "invoice_buyer", "invoicebuyer"];
    public static readonly string[] InvoiceNetKeys = ["invoice_net"];
    public static readonly string[] InvoiceCurrencyKeys = ["invoice_currency"];

    /// <summary>
    /// Payment type, amount and currency have their own keys, in the long form of the payer's.
    /// </summary>
    public static readonly string[] PaymentTypeKeys = ["payment_type"];
    public static readonly string[] PaymentAmountKeys = ["payment_amount"];
    public static readonly string[] PaymentCurrencyKeys = ["payment_currency"];
    public static readonly string[] PaymentPayerKeys = ["payment_payer", "payer"];
    public static readonly string[] PaymentRecipientKeys = ["payment_recipient", "recipient"];
    
    public static readonly string ProductionOrder = "productionorder";
}
