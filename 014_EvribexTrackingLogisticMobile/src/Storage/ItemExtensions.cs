/*
 * Converts a local Item into transmission objects for synchronization messages. AsItemBase picks
 * the shape: an item without a unique identifier becomes an ItemQuantity, a GTIN item becomes a
 * DeterminedItem, and any other item becomes a plain Item with only its scanned code.
 */
using System;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Repository.Transmission.Interfaces.Objects;
using Item = Evribex.Tracking.Logistic.Mobile.Model.Item;

namespace Evribex.Tracking.Logistic.Mobile.Storage
{
    internal static partial class ItemExtensions
    {
        [Obsolete]
        public static ItemBase AsItemBase(this Item item,
            ItemDescriptorService descriptorService)
        {
            return item.HasUniqueIdentifier ?
                descriptorService.IsGtinCode(item) ? 
                    (ItemBase)item.AsDeterminatedItem() :
                    (ItemBase)item.AsItem() 
                : item.AsQuantityElement();
        }

        [Obsolete]
        public static DeterminedItem AsDeterminatedItem(this Item item)
        {
            // Missing values get placeholders: an empty or null ProductCode becomes "Unknown", and
            // a null unit type becomes "Undefined", while an empty unit type is kept.
            return new DeterminedItem
            {
                Codes = new[] { new ScannedCode { Code = item.ItemCode } },

                ProductCode = !string.IsNullOrEmpty(item.ProductCode) ? item.ProductCode : "Unknown",
                UnitType = item.ProductUnitType ?? "Undefined"
            };
        }

        [Obsolete]
        public static Repository.Transmission.Interfaces.Objects.Item AsItem(this Item item)
        {
            return
              new Repository.Transmission.Interfaces.Objects.Item
              {
                  Codes = new[] { new ScannedCode { Code = item.ItemCode } }
              };
        }

        [Obsolete]
        public static ItemQuantity AsQuantityElement(this Item item)
        {
            // The item code is sent as ProductCode, the quantity is converted to decimal, and a
            // null unit type becomes "Undefined".
            return new ItemQuantity
            {
                ProductCode = item.ItemCode,
                Quantity = Convert.ToDecimal(item.Quantity),
                UnitType = item.ProductUnitType ?? "Undefined"
            };
        }
    }
}
