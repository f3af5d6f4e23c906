/*
 * Switches this page's toolbar between a normal button set and a delete-only mode in response to
 * events raised by its ScanOperationViewModel. When the binding context changes, the page moves
 * its event subscriptions from the previous view model to the new one, so only the current context
 * drives the buttons. Opening the popup menu hides Cancel, Finish and Keyboard, shows Delete, and
 * hands Delete the selected item. Closing the menu restores the three buttons and hides Delete.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Model;
using Evribex.Tracking.Logistic.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanOperationView : BaseContentPage
    {
        /// <summary>
        /// The view model whose events this page last subscribed to, kept so those handlers can be
        /// detached when the context changes.
        /// </summary>
        private ScanOperationViewModel prevContext;

        private global::Xamarin.Forms.ImageButton KeyboardButton;

        private global::Xamarin.Forms.ImageButton CancelButton;

        private global::Xamarin.Forms.ImageButton FinishButton;

        private global::Xamarin.Forms.ImageButton DeleteButton;

        protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.ForceBackToList;

        public ScanOperationView()
        {
            InitializeComponent();
            // On iOS, keeps the page's content inside the safe area.
            global::Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<global::Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            
            // Detach from the old context first so a replaced view model can no longer toggle this
            // page's buttons.
            if (prevContext != null)
            {
                prevContext.OpenPopupMenuSelected -= OpenPopupMenuSelected;
                prevContext.CloseContextMenuSelected -= CloseContextMenuSelected;
            }

            if (BindingContext is ScanOperationViewModel viewModel)
            {
                viewModel.OpenPopupMenuSelected += OpenPopupMenuSelected;
                viewModel.CloseContextMenuSelected += CloseContextMenuSelected;

                prevContext = viewModel;
            }

            // A context of another non-null type leaves this reference unchanged; only null clears
            // it.
            if (BindingContext == null)
                prevContext = null;
        }

        public void OpenPopupMenuSelected(object sender, RItem selectedItem)
        {
            if(BindingContext is ScanOperationViewModel)
            {
                CancelButton.IsVisible = false;
                FinishButton.IsVisible = false;
                KeyboardButton.IsVisible = false;
                DeleteButton.IsVisible = true;
                // The delete command receives the item chosen in the popup, so it acts on that
                // item.
                DeleteButton.CommandParameter = selectedItem;
            }
        }

        public void CloseContextMenuSelected(object sender, object events)
        {
            if(BindingContext is ScanOperationViewModel)
            {
                CancelButton.IsVisible = true;
                FinishButton.IsVisible = true;
                KeyboardButton.IsVisible = true;
                // This mirrors the open handler, hiding Delete and restoring the normal toolbar.
                DeleteButton.IsVisible = false;
            }
        }
    }
}
