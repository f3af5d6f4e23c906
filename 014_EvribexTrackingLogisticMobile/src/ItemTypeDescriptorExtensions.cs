/*
 * Extension predicates that compare an item type, or the ItemType of a descriptor, with a target
 * type; each named check passes a fixed type to IsOfItemType.
 */
namespace Evribex.Tracking.Logistic.Mobile
{
    internal static class ItemTypeDescriptorExtensions
    {
        public static bool IsItemType(this ItemType itemType, ItemType target)
        {
            return itemType == target;
        }

        [System.Obsolete]
        public static bool IsOfItemType(this Model.ItemTypeDescriptor itemTypeDescriptor, ItemType target)
        {
            // Undefined never matches here, even when the target is also Undefined, whereas
            // IsItemType above returns true for Undefined against Undefined.
            return itemTypeDescriptor.ItemType != ItemType.Undefined && itemTypeDescriptor.ItemType == target;
        }

        [System.Obsolete]
        public static bool IsSSCC(this Model.ItemTypeDescriptor itemTypeDescriptor)
        {
            return IsOfItemType(itemTypeDescriptor, ItemType.Sscc);
        }

        [System.Obsolete]
        public static bool IsSOLVATIAPallet(this Model.ItemTypeDescriptor itemTypeDescriptor)
        {
            return IsOfItemType(itemTypeDescriptor, ItemType.SOLVATIAPallet);
        }

        [System.Obsolete]
        public static bool IsJALVEVOPallet(this Model.ItemTypeDescriptor itemTypeDescriptor)
        {
            return IsOfItemType(itemTypeDescriptor, ItemType.JALVEVOPallet);
        }

        [System.Obsolete]
        public static bool IsDorveraCard(this Model.ItemTypeDescriptor itemTypeDescriptor)
        {
            return IsOfItemType(itemTypeDescriptor, ItemType.DorveraCard);
        }
    }
}
