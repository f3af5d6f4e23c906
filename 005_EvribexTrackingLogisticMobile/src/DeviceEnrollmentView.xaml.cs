/*
 * Builds a XAML-compiled page whose back navigation is set to the Disabled behaviour and whose
 * content, on iOS, stays inside the safe area.
 */
using Evribex.Tracking.Logistic.Mobile.Controls;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceEnrollmentView : BaseContentPage
    {
        /// <summary>
        /// Every instance reports Disabled; what that means for back navigation is decided by the
        /// base page.
        /// </summary>
        protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.Disabled;
        public DeviceEnrollmentView()
        {
            InitializeComponent();
            // On iOS, pads the layout so content stays clear of the notch and home indicator;
            // other platforms ignore this setting.
            On<iOS>().SetUseSafeArea(true);
        }
    }
}
