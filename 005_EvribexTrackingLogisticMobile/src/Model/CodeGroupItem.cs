/*
 * Wraps one scanned item of a code group for display in a grid. It builds the label text and font
 * size from the item's code and the device settings. It also tracks a selection flag that drives
 * the background color. Its command toggles that flag; when the group's parent container is a
 * ScanOperationViewModel, it also keeps that view model's last tapped item in step and opens or
 * closes its context menu.
 */
using System.Text.RegularExpressions;
using Evribex.Tracking.Logistic.Dorvera;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.UI;
using Xamarin.Forms;
using DorveraCard = Evribex.Tracking.Logistic.Dorvera.DorveraCard;
using Resources = Evribex.Tracking.Logistic.Mobile.Properties.Resources;

namespace Evribex.Tracking.Logistic.Mobile.Model
{
    public class CodeGroupItem : BaseNotificationObject
    {
        private bool _isSelectedInGrid;
        public RItem Item { get; }
        public CodeGroup Group { get; }
        public Command<CodeGroupItem> SelectedItemCommand { get; }

        public CodeGroupItem(CodeGroup group, RItem item)
        {
            Group = @group;
            Item = item;
            SelectedItemCommand = new Command<CodeGroupItem>(DoSelectItem);
        }

        public string ContentDisplay
        {
            get
            {
                RItemTypeDescriptor itemTypeDescriptor = Item.GetItemTypeDescriptor();

                // Card items show the serial number parsed from the display code; when parsing
                // fails and no serial is available, the raw display code is shown instead.
                if (itemTypeDescriptor != null && itemTypeDescriptor.IsDorveraCard())
                {
                    if (!DorveraCard.TryParse(Item.DisplayItemCode, out DorveraCard card))
                    {
                        if (string.IsNullOrEmpty(card?.SerialNumber))
                        {
                            return Item.DisplayItemCode;
                        }
                    }

                    return card.SerialNumber;
                }
                else
                {
                    if (!DependencyService.Resolve<IApplicationContext>().DeviceSettings.IsSyrarexFeatureActivated)
                    {
                        const int maxLength = 55;
                        int codeLength = Item.DisplayItemCode.Length;
                        string labelDisplay = Item.DisplayItemCode;
                        // Codes over 55 characters lose their middle. For a 60-character code,
                        // diff is 5 and the split is at 30, so characters 0 to 29 are kept, then
                        // "...", then characters 35 to 59, giving 58 characters. If the slicing
                        // throws, the full code is used.
                        if (codeLength > maxLength)
                        {
                            try
                            {
                                int diff = codeLength - maxLength;

                                int codeDividerPosition = codeLength / 2;

                                labelDisplay = Item.DisplayItemCode.Substring(0, codeDividerPosition) + "..." +
                                               Item.DisplayItemCode.Substring(codeDividerPosition + diff, codeLength - (codeDividerPosition + diff));
                            }
                            catch
                            {
                                labelDisplay = Item.DisplayItemCode;
                            }
                        }

                        // A quantity above one is appended, e.g. "ABC (3x)".
                        return Item.Quantity <= 1 ? labelDisplay : $"{labelDisplay} ({Item.Quantity}x)";
                    }
                    else
                    {
                        // With the feature on, the item code is resolved as an SGTIN item to show
                        // barcode and serial number; if nothing resolves, the display code is
                        // used.
                        var resolver = new SgtinResolver();
                        ResolverResult item = resolver.Resolve(new RItemTypeDescriptor() { Name = "SGTINItems" }, Item.ItemCode);
                        if (item != null)
                        {
                            return Resources.Item_EAN + ": " + Item.ProductBarcode + " \t " + Resources.Item_SerialNumberAbbr + ": " + item.SerialNumber;
                        }
                        return Item.DisplayItemCode;
                    }
                }
            }
        }

        public int FontItemSize
        {
            get
            {
                if (!DependencyService.Resolve<IApplicationContext>().DeviceSettings.IsSyrarexFeatureActivated)
                {
                    int codeLength = Item.DisplayItemCode.Length;
                    int fontSize = 14;
                    // Longer codes get smaller fonts: 50 or more characters use 10, 40 to 49 use
                    // 12, and shorter ones 14. With the feature on, the size is 12 whatever the
                    // length.
                    if (codeLength >= 50)
                    {
                        fontSize = 10;
                    }
                    else if (codeLength >= 40)
                    {
                        fontSize = 12;
                    }

                    return fontSize;
                }

                return 12;
            }
        }

        public bool IsSelectedInGrid
        {
            get => _isSelectedInGrid;
            set
            {
                _isSelectedInGrid = value;
                // The notification is raised for ItemBackgroundColor so bound views redraw the
                // highlight; none is raised for IsSelectedInGrid itself.
                RaisePropertyChanged(nameof(ItemBackgroundColor));
            }
        }

        public Color ItemBackgroundColor
        {
            get { return _isSelectedInGrid ? Color.FromRgb(224, 224, 224) : Color.White; }
        }

        public static void DoSelectItem(CodeGroupItem item)
        {
            item.IsSelectedInGrid = !item.IsSelectedInGrid;

            if (item.Group?.Parent?.Container is ScanOperationViewModel vm && vm.CodeCounter != null)
            {
                // The previous last tapped item is unhighlighted first, which leaves at most one
                // highlighted item. Tapping the same item twice first selects it, records it and
                // opens the menu. The second tap deselects it, clears the record and closes the
                // menu.
                if (vm.CodeCounter.LastTappedItem != null)
                    vm.CodeCounter.LastTappedItem.IsSelectedInGrid = false;
                if (!item.IsSelectedInGrid && vm.CodeCounter.LastTappedItem != null &&
                    item.Item.ItemCode == vm.CodeCounter.LastTappedItem.Item.ItemCode)
                    vm.CodeCounter.LastTappedItem = null;
                else
                    vm.CodeCounter.LastTappedItem = item;

                if (item.IsSelectedInGrid)
                {
                    vm.OpenContextMenu(item.Item);
                }
                else
                {
                    vm.CloseContextMenu();
                }
            }
        }
    }
}
