/*
 * Code-behind for a compiled XAML page that builds its layout, keeps content inside the iOS safe
 * area and selects the GoHome back behaviour.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutView : BaseContentPage
    {
        protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.GoHome;

        public AboutView()
        {
            InitializeComponent();
            // Applies only on iOS; it insets content so it stays clear of the notch and status
            // bar.
            On<iOS>().SetUseSafeArea(true);
        }
    }
}
