/*
 * Submenu entry that stays hidden until its parent expands it: visibility needs both
 * CanBeDisplayed and IsExpanded, both start false, and the entry takes its parent's colour.
 */
using System;
using Evribex.Tracking.Logistic.Mobile.Enums;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class DynamicSubMenuItem : DynamicMenuItem
    {
        public DynamicMenuItem ParentMenuItem { get; private set; }
        public bool IsExpanded { get; set; }

        public override bool IsVisible
        {
            get { return this.CanBeDisplayed && IsExpanded; }
        }

        public DynamicSubMenuItem(DynamicMenuItem parentMenuItem, ScanModes id, MobileRoles op, string name, string description, Action action, string iconImage)
            : base(id, op, name, description, action, iconImage)
        {
            this.ParentMenuItem = parentMenuItem;
            this.CanBeDisplayed = false;
            this.IsExpanded = false;
            // Copied once at construction, so reassigning the parent's ColorValue later does not
            // update this entry.
            this.ColorValue = parentMenuItem.ColorValue;
            this.IsDynamicMenuItem = false;
            this.IsDynamicSubMenuItem = true;
        }
    }
}
