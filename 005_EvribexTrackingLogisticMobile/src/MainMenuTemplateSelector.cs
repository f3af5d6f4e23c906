/*
 * Chooses the list cell for main menu entries: sub-menu items get a SubmenuItemViewCell template
 * and plain menu items a MenuItemViewCell template, both built once and reused.
 */
using System;
using Evribex.Tracking.Logistic.Mobile.Views.ViewCells;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class MainMenuTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate subMenuItemTemplate;
        private readonly DataTemplate menuItemTemplate;

        public MainMenuTemplateSelector()
        {
            menuItemTemplate = new DataTemplate(typeof(MenuItemViewCell));
            subMenuItemTemplate = new DataTemplate(typeof(SubmenuItemViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The sub-menu check runs first, so an item that is both types gets the sub-menu cell;
            // any other item type throws.
            if (item is DynamicSubMenuItem) return subMenuItemTemplate;
            if (item is DynamicMenuItem) return menuItemTemplate;
            throw new Exception("Error determining menu item template to render!");
        }
    }
}
