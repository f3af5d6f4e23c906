/*
 * Maps each scan mode to the resource-style name of its image, as an extension method on
 * ScanModes. The switch is a plain lookup with no state. Several modes share one image, Login uses
 * the About icon instead of a Menu image, and any mode without a case gets an empty string, which
 * callers must handle.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;

namespace Evribex.Tracking.Logistic.Mobile.Helpers
{
    public static class ScanModeImages
    {
        public static string ScanModeIcon(this ScanModes scanMode)
        {
            switch (scanMode)
            {
                // The only mode whose image lives under Images.About rather than Images.Menu.
                case ScanModes.Login:
                    return "Evribex.Tracking.Logistic.Mobile.Images.About.Icon.png";
                case ScanModes.Aggregate:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Aggregate.png";
                case ScanModes.Arrival:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Arrival.png";
                case ScanModes.Destruction:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Destruction.png";
                // Sales maps to DirectSale.png and SalesTrip to DirectSaleTrip.png, so the file
                // names do not match the mode names.
                case ScanModes.Sales:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.DirectSale.png";
                case ScanModes.SalesTrip:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.DirectSaleTrip.png";
                case ScanModes.Disaggregate:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Disaggregate.png";
                case ScanModes.Events:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Events.png";
                case ScanModes.Inventory:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Inventory.png";
                case ScanModes.LabelPrint:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.LabelPrint.png";
                case ScanModes.Logout:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Logout.png";
                case ScanModes.Open:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Open.png";
                // Shares Disaggregate.png with ScanModes.Disaggregate.
                case ScanModes.OutboundDisaggregation:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Disaggregate.png";
                case ScanModes.DispatchOutboundPostal:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Dispatch_Postal.png";
                case ScanModes.DispatchOutboundTransport:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Dispatch_Transport.png";
                // Fall-through case: both return-related modes resolve to Return.png.
                case ScanModes.SalesReturn:
                case ScanModes.SaleAfterSecondTrip:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Return.png";
                case ScanModes.Settings:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Settings.png";
                case ScanModes.Synchronize:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Synchronize.png";
                // Fall-through case: InboundDisaggregation shows the Transloading image, not the
                // Disaggregate image used for OutboundDisaggregation.
                case ScanModes.Transloading:
                case ScanModes.InboundDisaggregation:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Transloading.png";
                case ScanModes.VendingMachine:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.VendingMachine.png";
                case ScanModes.Import:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Import.png";
                case ScanModes.GenericMovement:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Generic.png";
                case ScanModes.Commissioning:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Commissioning.png";
                // Packing reuses Aggregate.png, the same image as ScanModes.Aggregate.
                case ScanModes.Packing:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.Aggregate.png";
                case ScanModes.ReadFinishedGoods:
                    return "Evribex.Tracking.Logistic.Mobile.Images.Menu.FinishedGoods.png";
                // Any value without a case above lands here and gets an empty string rather than
                // an exception.
                default:
                    return string.Empty;
            }
        }
    }
}
