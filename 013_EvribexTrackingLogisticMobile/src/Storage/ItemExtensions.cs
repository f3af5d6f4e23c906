/*
 * Converts a stored RItem into one of three transmission objects for one event: an ItemQuantity, a
 * plain Item or a DeterminedItem. AsItemBase picks among them in order: an unlabelled type
 * descriptor comes first, then a GTIN code, and otherwise AsDeterminatedItem decides. The eventUid
 * selects which recorded scan time goes with the code, and an item with no scan for that event
 * gets a null time.
 */
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using System.CodeDom;
using System.Linq;
using Item = Evribex.Tracking.Repository.Transmission.Interfaces.Objects.Item;

namespace Evribex.Tracking.Logistic.Mobile.Storage
{
	internal static partial class ItemExtensions
	{
		public static ItemBase AsItemBase(this RItem item, string eventUid)
		{
            var typeDescriptor = item.GetItemTypeDescriptor();
            // A null descriptor skips the quantity branch, so such items go on to the GTIN check.
            if (typeDescriptor != null && typeDescriptor.IsUnlabelled)
            {
                return item.AsQuantityElement();
            }

            if (item.IsGtinCode())
            {
                return item.AsItem(eventUid);
			}
			return item.AsDeterminatedItem(eventUid);
		}

		public static ItemBase AsDeterminatedItem(this RItem item, string eventUid)
		{
            // The placeholder strings "Unknown" and "Undefined" are treated as absent and become
            // null.
            var productCode = item.ProductCode != "Unknown" ? item.ProductCode : null;
            var productUnitType = item.ProductUnitType != "Undefined" ? item.ProductUnitType : null;
            var typeDescriptor = item.GetItemTypeDescriptor();

            // With no product code, a known descriptor that is neither SSCC nor EpcClass yields a
            // plain Item carrying only the code; a null descriptor still produces a
            // DeterminedItem.
            if (productCode == null && typeDescriptor != null && !typeDescriptor.IsSSCC() && !typeDescriptor.IsOfItemType(ItemType.EpcClass))
            {
                return new Item
                {
                    Codes = new[]
                    {
                        new ScannedCode
                        {
                            Code = item.DisplayItemCode,
                            ScanningDateTime = item.ScanTimes.FirstOrDefault(s => s.EventUid == eventUid)?.ScanTimeUtc
                        }
                    }
                };
            }

            // Empty barcode strings are likewise turned into null.
            return new DeterminedItem
            {
                Codes = new[]
                    {
                        new ScannedCode
                        {
                            Code = item.DisplayItemCode,
                            ScanningDateTime = item.ScanTimes.FirstOrDefault(s => s.EventUid == eventUid)?.ScanTimeUtc
                        }
                    },
                ProductCode = productCode,
                UnitType = productUnitType,
                Barcode = !string.IsNullOrEmpty(item.ProductBarcode) ? item.ProductBarcode : null,
                BarcodeVariant = !string.IsNullOrEmpty(item.ProductBarcodeVariant) ? item.ProductBarcodeVariant : null,
            };
        }

        public static Item AsItem(this RItem item, string eventUid)
		{
			return new Item
			{
				Codes = new[]
				{
					new ScannedCode
					{
						Code = item.DisplayItemCode,
						ScanningDateTime = item.ScanTimes.FirstOrDefault(s => s.EventUid == eventUid)?.ScanTimeUtc
					}
				}
			};
		}

		public static ItemQuantity AsQuantityElement(this RItem item)
		{
			// Unlike AsDeterminatedItem, a null unit type becomes "Undefined" here, and the
			// display code is sent as the product code.
			return new ItemQuantity
			{
				ProductCode = item.DisplayItemCode,
				Quantity = (decimal)item.Quantity,
				UnitType = item.ProductUnitType ?? "Undefined"
			};
		}
	}
}
