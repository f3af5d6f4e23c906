/*
 * Scrolls a text view back to the top whenever the bound view model raises its scroll-to-top
 * event, listening only while the page is on screen. Going back pops this page.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EulaPrivacyPolicyView : BaseContentPage
    {
        public EulaPrivacyPolicyView()
        {
            InitializeComponent();

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.PopThisView;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (BindingContext is EulaPrivacyPolicyViewModel viewModel)
            {
                // The pattern match skips subscribing when the binding context is null or of
                // another type.
                viewModel.OnScrollToTop += OnScrollUpEvent;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (BindingContext is EulaPrivacyPolicyViewModel viewModel)
            {
                // Unsubscribing here keeps the handler from being attached twice when the page
                // reappears.
                viewModel.OnScrollToTop -= OnScrollUpEvent;
            }
        }

        protected void OnScrollUpEvent(object sender, System.EventArgs e)
        {
            // If no ScrollView named TextScroller is found, the result is null and the scroll is
            // skipped.
            var customScroller = ((Element) Content).FindByName("TextScroller") as Xamarin.Forms.ScrollView;
            customScroller?.ScrollToAsync(0, 0, false);
        }
    }
}
