/*
 * Sets up a page that keeps to the iOS safe area on a light grey background and, each time it
 * appears, broadcasts that live notification may synchronize.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogInOutView
    {
        public LogInOutView()
        {
            InitializeComponent();
            // These platform-specific settings take effect only on iOS.
            On<iOS>().SetUseSafeArea(true);
            On<iOS>().Element.BackgroundColor = Color.FromHex("#e0e0e0");
        }

        protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.CannotGoBack;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Sent on every appearance; only subscribers registered with matching object and bool
            // types and this message name receive it.
            MessagingCenter.Send<object, bool>(this, "LiveNotificationCanSynchronize", true);
        }
    }
}
