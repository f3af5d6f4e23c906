/*
 * Displays event details. The constructor loads the XAML, sets DocumentTemplate as the item
 * template for the Documents layout and enables iOS safe-area insets, and each appearance resets
 * ItemDetail's color index.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class EventDetailView : BaseContentPage
    {
        public EventDetailView()
        {
            this.InitializeComponent();
            // This must follow InitializeComponent, which creates Documents and DocumentTemplate.
            BindableLayout.SetItemTemplate(Documents, DocumentTemplate);
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.ClearAndGoBack;
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The reset is skipped when the page is bound to any other context type.
            if (this.BindingContext is EventDetailViewModel)
            {
                ItemDetail.ResetColorIndex();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
