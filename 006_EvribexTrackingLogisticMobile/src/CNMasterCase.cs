/*
 * Runs the base regex resolution, relabels any identified result as CNCarton, and tags the result
 * with the "Shipping Case" unit type.
 */
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class CNMasterCase : RegexResolver
    {
        public override ResolverResult Resolve(RItemTypeDescriptor itemTypeDescriptor, string code)
        {
            var result = base.Resolve(itemTypeDescriptor, code);
            if (result.ItemType != ItemType.Unidentified)
            {
                result.OverrideItemType(ItemType.CNCarton);
            }
            // Also set on unidentified results, so those carry this unit type too.
            result.UnitType = "Shipping Case";
            return result;

        }

    }
}
