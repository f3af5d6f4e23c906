/*
 * Selects items by ItemToEventFlags bits: the first with the 2 bit set, or all with the 1 bit set,
 * as a list.
 */
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Model;

namespace Evribex.Tracking.Logistic.Mobile
{
    public static partial class AggregationExtensions
    {
        [System.Obsolete]
        public static Item GetParentItemOrDefault(this IEnumerable<Item> items)
        {
            // Flags 3 passes both tests; no match returns default.
            return items.FirstOrDefault(i=> (i.ItemToEventFlags & 2) == 2);
        }

        [System.Obsolete]
        public static List<Item> OnlyChildren(this IEnumerable<Item> items)
        {
            return items.Where(i => (i.ItemToEventFlags & 1) == 1).ToList();
        }
    }

}
