/*
 * Turns scan modes, event types and unit-type names into localized display text from the Resources
 * class, and maps event types to scan modes. Event names arrive as strings and are parsed into
 * EventTypes before the same switch lookup runs. Unit-type names have their spaces stripped and
 * aliases from the Constants lists folded into a canonical name, which then forms a resource key.
 * Unmatched enum values fall back to fixed English text or NotDefined, and unknown unit types fall
 * back to the input name, but an unparseable event string throws.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Properties;
using System.Linq;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// The class is static so that the single-argument GetUnitTypeLocalized can be declared as an
    /// extension method on string.
    /// </summary>
    public static class ResourceHelper
    {
        /// <summary>
        /// Retrieves the localized string matching the provided scan mode
        /// </summary>
        public static string GetModeFromResources(Enums.ScanModes scanMode)
        {
            // No default branch exists, so any ScanModes value not listed here, including
            // NotDefined, falls through to the fallback text after the switch.
            switch (scanMode)
            {
                case ScanModes.PreDeterminedSalesViaPostalConsigment:
                    return Resources.MenuItem_PreDeterminedSalesViaPostalConsignment;

                case ScanModes.PreDeterminedSalesViaTransport:
                    return Resources.MenuItem_PreDeterminedSalesViaTransport;

                case ScanModes.ScanIn:
                    return Resources.MenuItem_ScanIn;

                case ScanModes.Inventory:
                    return Resources.MenuItem_Inventory;

                case ScanModes.ScanReturn:
                    return Resources.MenuItem_ScanReturn;

                case ScanModes.ReturnByDeliveryNote:
                    return Resources.MenuItem_ReturnByDeliveryNote;

                case ScanModes.ScanOpen:
                    return Resources.MenuItem_ScanOpen;

                case ScanModes.Aggregate:
                    return Resources.MenuItem_Aggregate;

                case ScanModes.Disaggregate:
                    return Resources.MenuItem_Disaggregate;

                case ScanModes.ScanDamaged:
                    return Resources.MenuItem_ScanDamaged;

                case ScanModes.DirectSale:
                    return Resources.MenuItem_DirectSale;

                case ScanModes.DirectSaleTrip:
                    return Resources.MenuItem_DirectSaleTrip;

                case ScanModes.Transloading:
                    return Resources.MenuItem_Transloading;

                case ScanModes.TransloadingByDeliveryNote:
                    return Resources.MenuItem_TransloadingByDeliveryNote;

                case ScanModes.VendingMachineTrip:
                    return Resources.MenuItem_VendingMachineTrip;

                case ScanModes.PartialDisagregation:
                    return Resources.MenuItem_PartialDisaggregation;

                case ScanModes.AddDocumentDeliveryNote:
                    return Resources.MenuItem_AddDeliveryNote;

                case ScanModes.AddDocumentInvoice:
                    return Resources.MenuItem_AddInvoice;

                case ScanModes.AddDocumentPaymentReceipt:
                    return Resources.MenuItem_AddPaymentReceipt;

                case ScanModes.LabelPrintMasterCase:
                    return Resources.MenuItem_LabelPrintMasterCase;

                case ScanModes.LabelReprintMasterCase:
                    return Resources.MenuItem_LabelReprintMasterCase;

                case ScanModes.LabelPrintCarton:
                    return Resources.MenuItem_LabelPrintCarton;

                case ScanModes.LabelPrintPallet:
                    return Resources.MenuItem_LabelPrintPallet;

                case ScanModes.ScanGeneric:
                    return Resources.MenuItem_ScanGeneric;

                case ScanModes.Import:
                    return Resources.MenuItem_Import;

                case ScanModes.ReturnEditReDispatch:
                    return Resources.MenuItem_ReturnEditReDispatch;

                case ScanModes.CodeActivation:
                    return Resources.MenuItem_CodeActivation;

                case ScanModes.PalletRework:
                    return Resources.MenuItem_PalletRework;

                // Both product-selection modes share one screen title, so the returned text cannot
                // tell them apart.
                case ScanModes.ProductSelection:
                case ScanModes.ProductSelectionPickOnly:
                    return Resources.ProductSelection_Title;

                case ScanModes.FinishedGoods:
                    return Resources.MenuItem_FinishedGoods;

            }

            // This fallback is a hard-coded English literal rather than a resource, so it is not
            // localized.
            return "Unknown operation";
        }

        /// <summary>
        /// Retrieves the localized event string matching the provided event name
        /// </summary>
        public static string GetEventFromResources(string eventTypeStr)
        {
            // Any exception from parsing propagates to the caller. For example, " shipment " is
            // parsed to EventTypes.Shipment and returns Synchronization_EventShipment.
            return GetEventFromResources(GetEventTypeFromString(eventTypeStr));
        }

        public static EventTypes GetEventTypeFromString(string eventTypeStr)
        {
            // Trim removes surrounding whitespace and the true argument makes the name match
            // case-insensitive. A null argument throws at Trim, and a name with no matching member
            // throws from Enum.Parse. A numeric string such as "3" is accepted as that raw value
            // even if no member has it, and the lookup overloads then return their fallbacks.
            return (EventTypes)System.Enum.Parse(typeof(EventTypes), eventTypeStr.Trim(), true);
        }

        /// <summary>
        /// Retrieves the localized event string matching the provided event
        /// </summary>
        public static string GetEventFromResources(EventTypes eventType)
        {
            // Some events share text: TransloadingByDeliveryNote reuses the Transloading string
            // and ReturnByDeliveryNote reuses the Return string, so the displayed text cannot be
            // mapped back to a single event.
            switch (eventType)
            {
                case EventTypes.Aggregation:
                    return Resources.Synchronization_EventAggregation;
                case EventTypes.Open:
                    return Resources.Synchronization_EventOpen;
                case EventTypes.Destruction:
                    return Resources.Synchronization_EventDestruction;
                case EventTypes.PostalConsignment:
                    return Resources.Synchronization_EventPostalConsignment;
                case EventTypes.Shipment:
                    return Resources.Synchronization_EventShipment;
                case EventTypes.Return:
                    return Resources.Synchronization_EventReturn;
                case EventTypes.Inventory:
                    return Resources.Synchronization_EventInventory;
                case EventTypes.Seizure:
                    return Resources.Synchronization_EventSeizure;
                case EventTypes.Stolen:
                    return Resources.Synchronization_EventStolen;
                case EventTypes.Receipt:
                    return Resources.Synchronization_EventReceipt;
                case EventTypes.Disaggregation:
                    return Resources.Synchronization_EventDisaggregation;
                case EventTypes.Burning:
                    return Resources.Synchronization_EventBurn;
                case EventTypes.StockAdd:
                    return Resources.Synchronization_EventStockAdd;
                case EventTypes.StockRemove:
                    return Resources.Synchronization_EventStockRemove;
                case EventTypes.DirectSale:
                    return Resources.Synchronization_EventDirectSale;
                case EventTypes.DirectSaleTrip:
                    return Resources.Synchronization_EventDirectSaleTrip;
                case EventTypes.Transloading:
                    return Resources.Synchronization_EventTransloading;
                case EventTypes.VendingMachineTrip:
                    return Resources.Synchronization_EventVendingMachineTrip;
                case EventTypes.TransloadingByDeliveryNote:
                    return Resources.Synchronization_EventTransloading;
                case EventTypes.ReturnByDeliveryNote:
                    return Resources.Synchronization_EventReturn;
                // Here the event name and the resource name differ: MarkingCode shows the Import
                // text and CodeActivation shows the Commissioning text.
                case EventTypes.MarkingCode:
                    return Resources.Synchronization_EventImport;
                case EventTypes.CodeActivation:
                    return Resources.Synchronization_EventCommissioning;
                case EventTypes.FinishedGoods:
                    return Resources.Synchronization_EventFinishedGoods;
            }

            return "Unknown Event Type";
        }

        /// <summary>
        /// Covers fewer events than the text lookup: Seizure, Stolen, Burning, StockAdd and
        /// StockRemove have localized strings above but no case here, so they return NotDefined
        /// along with any other unlisted value.
        /// </summary>
        public static ScanModes GetScanModeFromEvent(EventTypes eventType)
        {
            switch (eventType)
            {
                case EventTypes.Aggregation:
                    return ScanModes.Aggregate;
                case EventTypes.Open:
                    return ScanModes.ScanOpen;
                case EventTypes.Destruction:
                    // Destruction maps to ScanDamaged, and Receipt maps to ScanIn below, so these
                    // scan modes do not share a name with their events.
                    return ScanModes.ScanDamaged;
                case EventTypes.PostalConsignment:
                    return ScanModes.PreDeterminedSalesViaPostalConsigment;
                case EventTypes.Shipment:
                    return ScanModes.PreDeterminedSalesViaTransport;
                case EventTypes.Return:
                    return ScanModes.ScanReturn;
                case EventTypes.Inventory:
                    return ScanModes.Inventory;
                case EventTypes.Receipt:
                    return ScanModes.ScanIn;
                case EventTypes.Disaggregation:
                    return ScanModes.Disaggregate;
                case EventTypes.DirectSale:
                    return ScanModes.DirectSale;
                case EventTypes.DirectSaleTrip:
                    return ScanModes.DirectSaleTrip;
                case EventTypes.Transloading:
                    return ScanModes.Transloading;
                case EventTypes.VendingMachineTrip:
                    return ScanModes.VendingMachineTrip;
                case EventTypes.TransloadingByDeliveryNote:
                    return ScanModes.TransloadingByDeliveryNote;
                case EventTypes.ReturnByDeliveryNote:
                    return ScanModes.ReturnByDeliveryNote;
                // MarkingCode maps to the Import scan mode, which matches the Import text used for
                // it in the event lookup.
                case EventTypes.MarkingCode:
                    return ScanModes.Import;
                case EventTypes.CodeActivation:
                    return ScanModes.CodeActivation;
                case EventTypes.FinishedGoods:
                    return ScanModes.FinishedGoods;
            }

            return ScanModes.NotDefined;
        }

        /// <summary>
        /// Retrieves the localized unit type string for the unit type name provided
        /// </summary>
        /// <param name="unitTypeName">Unit type name</param>
        /// <param name="isoCountryCode">Country Code</param>
        public static string GetUnitTypeLocalized(string unitTypeName, string isoCountryCode)
        {
            // The base text comes from the extension overload, so alias folding and fallbacks
            // apply before the suffix is added. For example, ("Pallet", "DE") gives the localized
            // pallet text followed by " [DE]".
            string result = GetUnitTypeLocalized(unitTypeName);

            // Only an exactly empty code skips the suffix. A null code passes this test and is
            // concatenated as nothing, so the result gains " []".
            if (isoCountryCode != string.Empty)
            {
                result = result + " [" + isoCountryCode + "]";
            }
            return result;
        }

        /// <summary>
        /// Retrieves the localized unit type string for the unit type name provided
        /// </summary>
        /// <param name="unitTypeName">Unit type name</param>
        public static string GetUnitTypeLocalized(this string unitTypeName)
        {
            // Null or empty input skips normalization and goes straight to the resource lookup
            // unchanged.
            string specialUnitType = unitTypeName;
            if (!string.IsNullOrEmpty(unitTypeName))
            {
                //remove all spaces
                specialUnitType = unitTypeName.Replace(" ", "");
                // Replace removes ordinary spaces, and Trim then strips other surrounding
                // whitespace such as tabs, so "Shipping Case" is tested as "ShippingCase". The
                // three list checks run in sequence on the updated value, so a name listed in a
                // later set overrides an earlier match: Pack wins over Bundle, and Bundle wins
                // over ShippingCase.
                if (Constants.UnitTypesConsideredAsShippingCase.Contains(specialUnitType.Trim(), System.StringComparer.InvariantCultureIgnoreCase))
                {
                    specialUnitType = "ShippingCase";
                }
                if (Constants.UnitTypesConsideredAsBundle.Contains(specialUnitType.Trim(), System.StringComparer.InvariantCultureIgnoreCase))
                {
                    specialUnitType = "Bundle";
                }
                if (Constants.UnitTypesConsideredAsPack.Contains(specialUnitType.Trim(), System.StringComparer.InvariantCultureIgnoreCase))
                {
                    specialUnitType = "Pack";
                }
            }
            // The key is the prefix plus the normalized name, for example
            // "ItemResolver_UnitType_Pack". ResourceManager matches keys case-sensitively by
            // default, so only folded aliases are sure to get canonical casing. A missing key
            // yields null, so the original unnormalized name is returned. A null input builds a
            // key with no suffix, and if that key is missing too, the result falls through to the
            // Undefined resource.
            return Resources.ResourceManager.GetString("ItemResolver_UnitType_" + specialUnitType) ?? unitTypeName ?? Resources.ItemResolver_UnitType_Undefined;
        }
    }
}
