/*
 * Runs the base regex resolution, relabels any identified result as a CN bundle, and tags the
 * result with the "Bundle" unit type.
 */
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class CNBundle : RegexResolver
    {
        public override ResolverResult Resolve(RItemTypeDescriptor itemTypeDescriptor, string code)
        {
            var result = base.Resolve(itemTypeDescriptor, code);
            if (result.ItemType != ItemType.Unidentified)
            {
                result.OverrideItemType(ItemType.CNBundle);
            }
            // Also set on unidentified results, so those carry this unit type too.
            result.UnitType = "Bundle";
            return result;
        }
    }
}
