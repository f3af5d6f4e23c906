/*
 * Describes one menu entry: its ScanModes id, role, texts, command, color and optional sub items.
 * The icon is resolved lazily from a cached image source. ColorValue drives a "#RRGGBB" Color
 * string, and the virtual IsVisible returns CanBeDisplayed.
 */
using System.Collections.Generic;
using System.Linq;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.UI;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    public class DynamicMenuItem : BaseNotificationObject
    {
        private readonly string _imageName;
        private ImageSource _imageIcon;

        public ScanModes Id { get; private set; }
        public string AutomationId { get; set; }

        public string Name { get; private set; }
        public string Description { get; private set; }

        public ImageSource IconImage
        {
            get
            {
                // Resolved on the first read that finds no cached icon and reused after that.
                if (_imageIcon == null)
                {
                    _imageIcon = CachedImageSource.GetCachedImageSource(_imageName);
                }

                return _imageIcon;
            }
        }

        public List<DynamicSubMenuItem> SubMenuItems { get; set; }

        private int colorValue;
        public int ColorValue
        {
            get { return colorValue; }
            set
            {
                colorValue = value;

                // The notification names Color, the string derived from this value, not ColorValue
                // itself.
                RaisePropertyChanged("Color");
            }
        }

        /// <summary>
        /// X6 gives at least six uppercase hex digits; for example, 0x989898 becomes "#989898" and
        /// 0xffffff becomes "#FFFFFF".
        /// </summary>
        public string Color => "#" + ColorValue.ToString("X6");
        public SimpleCommand Command { get; set; }
        public bool CanBeDisplayed { get; set; }
        public virtual bool IsVisible
        {
            get
            {
                return CanBeDisplayed;
            }
        }

        public bool IsDynamicMenuItem { get; protected set; } = true;
        public bool IsDynamicSubMenuItem { get; protected set; } = false;
        public MobileRoles AssociatedRole { get; protected set; }

        /// <summary>
        /// Creates the list on first use; duplicate sub items are not checked.
        /// </summary>
        public void AddSubMenuItems(DynamicSubMenuItem payload)
        {
            if (SubMenuItems == null)
            {
                SubMenuItems = new List<DynamicSubMenuItem>();
            }
            SubMenuItems.Add(payload);
        }

        /// <summary>
        /// Returns the first item with the given id, or null when none matches.
        /// </summary>
        public static DynamicMenuItem FindDynamicMenuItem(List<DynamicMenuItem> dynamicMenuItems, ScanModes id)
        {
            return dynamicMenuItems.Where(x => x.Id == id).FirstOrDefault();
        }

        public DynamicMenuItem(ScanModes id, MobileRoles op, string name, string description, System.Action action, string iconImage)
        {
            Id = id;
            // Automation id is "briveria#" followed by the enum name, e.g.
            // "briveria#Configuration".
            AutomationId = "briveria#" + id;
            AssociatedRole = op;
            Name = name;
            Description = description;
            Command = new SimpleCommand(action);
            _imageName = iconImage;
            // New items start displayable and white.
            CanBeDisplayed = true;
            ColorValue = 0xffffff;
        }
    }
}
