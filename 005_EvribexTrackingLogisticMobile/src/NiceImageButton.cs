using Plugin.Iconize;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
    /// <summary>
    /// A button with a font icon (IconName, e.g. "fas-download") beside its text; the platform renderer draws the icon.
    /// </summary>
    public class NiceImageButton : IconButton
    {
        public static readonly BindableProperty IconNameProperty =
            BindableProperty.Create(nameof(IconName), typeof(string), typeof(NiceImageButton));

        public string IconName
        {
            get => (string)GetValue(IconNameProperty);
            set => SetValue(IconNameProperty, value);
        }
    }
}
