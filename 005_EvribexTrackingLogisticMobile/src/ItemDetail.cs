/*
 * Wraps one RItem for display in a list with alternating row colors. A static counter shared by
 * all instances marks each new wrapper as even or odd in creation order. ResetColorIndex must run
 * before building a new list so that its first row starts at White.
 */
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Properties;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class ItemDetail
    {
        private static int _colorIndex = 0;
        readonly RItem _payloadItem;
        public bool isEvenElement;
        public ItemDetail(RItem payloadItem)
        {
            _payloadItem = payloadItem;
            // Reads the counter, then increments it: 0 gives even (White), 1 gives odd
            // (LightYellow), 2 gives even again.
            isEvenElement = (_colorIndex++ % 2) == 0;
        }

        // Background color of each Item
        public Xamarin.Forms.Color BackgroundColor => isEvenElement ? Xamarin.Forms.Color.White : Xamarin.Forms.Color.LightYellow;
        public string ItemCode => _payloadItem?.DisplayItemCode;

        public string Gtin => _payloadItem?.ProductBarcode;
        public string ProductDescription => _payloadItem.ProductDescription;

        public string Quantity => _payloadItem.Quantity.ToString();

        /// <summary>
        /// A null item yields the unknown-unit resource text instead of a localized unit.
        /// </summary>
        public string UnitType => _payloadItem == null ? Properties.Resources.Scan_ConfirmScreenUnkownUnitType : ResourceHelper.GetUnitTypeLocalized(_payloadItem?.ProductUnitTypeLocalized);

        public static void ResetColorIndex() {

              _colorIndex = 0;
        }
    }
}
