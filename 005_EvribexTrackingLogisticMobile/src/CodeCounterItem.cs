/*
 * Plain data holders that pair a stored item with the display items shown for it. Each display
 * entry carries its own item, status and group. The validity record adds a scanned quantity and a
 * display status for one such pairing. No logic is kept here.
 */
using Evribex.Tracking.Logistic.Mobile.Model;
using System.Collections.Generic;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class CodeCounterItem
    {
        public CodeCounterItem(RItem storageItem, List<ItemDisplay> displayItems)
        {
            this.StorageItem = storageItem;
            this.DisplayItems = displayItems;
        }

        public RItem StorageItem { get; set; }
        public List<ItemDisplay> DisplayItems { get; set; }
    }

    public class ItemDisplay
    {
        public RItem RItem { get; set; }
        public DisplayStatus Status { get; set; }
        public CodeGroup Group { get; set; }
    }

    public class CodeCounteritemValidity
    {
        public CodeCounterItem CodeItems { get; set; }
        public CodeGroup Group { get; set; }
        public int ScannedQuantity { get; set; }
        public DisplayStatus DisplayStatus { get; set; }

    }
}
