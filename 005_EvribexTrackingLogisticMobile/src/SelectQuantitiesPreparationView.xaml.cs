/*
 * Code-behind for a compiled XAML page that builds its layout, keeps its content inside the iOS
 * safe area, and chooses the navigation-stack back behaviour from its base page.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectQuantitiesPreparationView : BaseContentPage
    {
        public SelectQuantitiesPreparationView()
        {
            InitializeComponent();
            // The safe-area setting is an iOS platform-specific, so other platforms ignore it.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.UseNavigationStack;
    }
}
