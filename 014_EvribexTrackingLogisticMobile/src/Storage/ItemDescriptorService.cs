/*
 * Indexes item type descriptors by ItemTypeId and answers whether an item's type counts as GTIN.
 * The type must have a descriptor that is neither SSCC nor either of the two pallet kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile.Storage
{
    [Obsolete("ItemDescriptorService Migrate?", true)]
    public class ItemDescriptorService
    {
        private readonly Dictionary<byte, ItemTypeDescriptor> descriptorsByItemTypeId;

        public ItemDescriptorService(IEnumerable<ItemTypeDescriptor> descriptors)
        {
            // ToDictionary throws on a repeated ItemTypeId, so each descriptor needs its own type
            // id.
            descriptorsByItemTypeId = descriptors.ToDictionary(d => d.ItemTypeId);
        }

        public bool IsGtinCode(Item item)
        {
            var hasDescriptor = descriptorsByItemTypeId.TryGetValue(item.ItemTypeId, out var descriptor);

            return hasDescriptor
                && !descriptor.IsSSCC()
                && !descriptor.IsSOLVATIAPallet()
                && !descriptor.IsJALVEVOPallet();
        }
    }
}
