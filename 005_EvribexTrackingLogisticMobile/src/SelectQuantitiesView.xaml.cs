/*
 * Code-behind for a Xamarin.Forms page that builds its XAML-defined content, turns on the iOS safe
 * area and overrides the base page's go-back behaviour.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectQuantitiesView : BaseContentPage
    {
        public SelectQuantitiesView()
        {
            InitializeComponent();
            // On iOS, keeps the page content inside the safe area so system bars and screen
            // cutouts do not cover it.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// Always returns GoBackward, overriding the setting declared by BaseContentPage.
        /// </summary>
        protected override GoBackBehaviour GoBackBehaviour {
            get { return GoBackBehaviour.GoBackward; }
        }

    }
}
