/*
 * Keeps the menu as one flat list in which sub items follow their parent, and exposes
 * VisibleMenuItems, a filtered snapshot rebuilt whenever visibility changes. RefreshVisibility
 * sets each item's CanBeDisplayed from the generic flag, role authorization and device settings.
 * ApplyGradientColor shades only the items in the current snapshot, starting from BaseColor and
 * adding StepColor per position, so items hidden at that moment keep their old color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.UI;
using Microsoft.Extensions.Logging;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class DynamicMenuViewModel : BasePageViewModel
    {
        public bool Enabled { get; set; }

        public List<DynamicMenuItem> MenuItems { get; } = new List<DynamicMenuItem>();
        /// <summary>
        /// The setter swaps in a new list and raises the notification; the list is never updated in
        /// place.
        /// </summary>
        private List<DynamicMenuItem> _visibleMenuItmes = new List<DynamicMenuItem>();
        public List<DynamicMenuItem> VisibleMenuItems
        {
            get
            {
                return _visibleMenuItmes;
            }
            set
            {
                _visibleMenuItmes = value;
                RaisePropertyChanged("VisibleMenuItems");
            }
        }

        public int BaseColor { get; protected set; }
        public int StepColor { get; protected set; }

        public DynamicMenuViewModel(ILogger<DynamicMenuViewModel> logger) : base(logger)
        {
            // Colors are 0xRRGGBB integers, and each step adds 4 to every channel.
            BaseColor = 0x909090;
            StepColor = 0x040404;
        }

        /// <summary>
        /// Unlike the other overload, this one leaves VisibleMenuItems unchanged.
        /// </summary>
        public void AddMenuItem(ScanModes scannerMode, MobileRoles op, string title, string description, Action action, string iconImage)
        {
            MenuItems.Add(new DynamicMenuItem(scannerMode, op, title, description, action, iconImage));
        }

        public void AddMenuItem(DynamicMenuItem preDeterminedMenuItem)
        {
            MenuItems.Add(preDeterminedMenuItem);

            // Sub items present at this call are flattened into MenuItems right after their
            // parent; sub items added to the parent later do not appear in MenuItems.
            if (preDeterminedMenuItem.SubMenuItems != null)
            {
                foreach (DynamicSubMenuItem subItem in preDeterminedMenuItem.SubMenuItems)
                {
                    MenuItems.Add(subItem);
                }
            }

            VisibleMenuItems = MenuItems.Where(mi => mi.IsVisible).ToList();
        }

        public void ToggleVisibilitySubmenuItems(DynamicMenuItem targetItem)
        {
            if (targetItem != null && targetItem.SubMenuItems != null)
            {
                foreach (DynamicSubMenuItem subMenuItem in targetItem.SubMenuItems)
                {
                    subMenuItem.IsExpanded = !subMenuItem.IsExpanded;
                }
            }

            // Writes the field and raises the notification directly, which has the same effect as
            // the setter.
            _visibleMenuItmes = new List<DynamicMenuItem>(MenuItems.Where(item => item.IsVisible));

            RaisePropertyChanged("VisibleMenuItems");
        }

        public void ApplyGradientColor()
        {
            for (int i = 0; i <= VisibleMenuItems.Count - 1; i++)
            {
                // Item i gets BaseColor + i * StepColor, capped at white. For example, index 2
                // gives 0x909090 + 0x080808 = 0x989898. Sub items take their parent's color.
                VisibleMenuItems[i].ColorValue = Math.Min(BaseColor + (StepColor * i), 0xffffff);
                if (VisibleMenuItems[i].SubMenuItems != null)
                {

                    foreach (DynamicSubMenuItem submenuItem in VisibleMenuItems[i].SubMenuItems)
                    {
                        submenuItem.ColorValue = VisibleMenuItems[i].ColorValue;
                    }
                }
            }

            RaisePropertyChanged("VisibleMenuItems");
        }

        public void RefreshVisibility(bool genericItemVisibility)
        {
            // Each enum value is looked up once, so only the first item carrying a given id is
            // updated.
            foreach (var id in (ScanModes[])Enum.GetValues(typeof(ScanModes)))
            {
                DynamicMenuItem dm = DynamicMenuItem.FindDynamicMenuItem(MenuItems, id);
                if (dm != null)
                {
                    // These five modes are eligible even when genericItemVisibility is false; all
                    // other modes follow the flag.
                    bool visibilityParameter = genericItemVisibility
                                                                    || id == ScanModes.SupplyChainFlow
                                                                    || id == ScanModes.ExternalValidations
                                                                    || id == ScanModes.InternalValidations
                                                                    || id == ScanModes.Geolocation
                                                                    || id == ScanModes.Configuration;

                    // Sub items are collapsed on every refresh.
                    if (dm is DynamicSubMenuItem item)
                        item.IsExpanded = false;

                    // A parent with sub items is shown only if it is eligible and at least one sub
                    // item's role is authorized, and a Selection sub item also needs
                    // EnableSsccManagement. The scan stops at the first match, and the parent's
                    // own role is not checked. An item without sub items needs eligibility plus
                    // authorization of its own role.
                    if (dm.SubMenuItems != null && dm.SubMenuItems.Count > 0)
                    {
                        bool isAnySubmenuVisible = false;
                        if (visibilityParameter)
                        {
                            foreach (var check in dm.SubMenuItems)
                            {
                                switch (check.Id)
                                {
                                    case ScanModes.Selection:
                                        isAnySubmenuVisible = isAnySubmenuVisible || (AppContext.AuthorizationProvider.CheckAuthorization(check.AssociatedRole) && AppContext.DeviceSettings.EnableSsccManagement);
                                        break;
                                    default:
                                        isAnySubmenuVisible = isAnySubmenuVisible || AppContext.AuthorizationProvider.CheckAuthorization(check.AssociatedRole);
                                        break;
                                }

                                if (isAnySubmenuVisible)
                                    break;
                            }
                        }
                        SetVisibilityMenuItem(dm, isAnySubmenuVisible);
                    }
                    else
                        SetVisibilityMenuItem(dm, visibilityParameter && AppContext.AuthorizationProvider.CheckAuthorization(dm.AssociatedRole));
                }
            }

            // Configuration must be available if Login is Required
            var config = DynamicMenuItem.FindDynamicMenuItem(MenuItems, ScanModes.Configuration);
            // Overrides the loop's result for Configuration: it is forced visible when login is
            // required.
            if (AppContext.DeviceSettings.LoginRequired)
                SetVisibilityMenuItem(config, true);

            // Rebuilt after the Configuration override, so the snapshot includes it.
            VisibleMenuItems = MenuItems.Where(mi => mi.IsVisible).ToList();
        }

        /// <summary>
        /// A null item is ignored, and CanBeDisplayed is written only when the value actually
        /// differs.
        /// </summary>
        public void SetVisibilityMenuItem(DynamicMenuItem item, bool visible)
        {
            if (item != null)
            {
                if (item.CanBeDisplayed != visible)
                {
                    item.CanBeDisplayed = visible;
                }
            }
        }
    }
}
