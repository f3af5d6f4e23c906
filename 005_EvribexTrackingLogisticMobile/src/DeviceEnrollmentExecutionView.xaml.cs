/*
 * Code-behind for the enrollment progress page: it loads the XAML, keeps content inside the iOS
 * safe area, and asks for confirmation before leaving on back.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    using Enums;
    using Views;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeviceEnrollmentExecutionView : BaseContentPage
    {
        public DeviceEnrollmentExecutionView()
        {
            InitializeComponent();

            On<iOS>().SetUseSafeArea(true);
        }

        protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.ConfirmExit;
    }
}
