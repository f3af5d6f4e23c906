/*
 * Button subclass whose constructor sets a black border of width 2, a white background and centred
 * placement. PinButtonGrid later sizes it and sets its corner radius and font size.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Controls.PinLogin
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class PinButton: Xamarin.Forms.Button
    {
        public PinButton()
        {
            base.BorderWidth = 2;
            base.BorderColor = Xamarin.Forms.Color.Black;
            base.BackgroundColor = Xamarin.Forms.Color.White;
            base.VerticalOptions = LayoutOptions.Center;
            base.HorizontalOptions = LayoutOptions.Center;
        }
    }
}
