/*
 * Base page where each subclass's back behaviour drives the toolbar back button and the hardware
 * back button. It also forwards appearing and disappearing to a binding context that implements
 * INotifiedOfViewAppearition.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.UI;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile.Views
{
    public abstract class BaseContentPage : ContentPage
    {
        protected abstract GoBackBehaviour GoBackBehaviour { get; }

        protected BaseContentPage()
        {
            // The abstract property is read from the base constructor, before the subclass
            // constructor runs, so overrides must not rely on subclass fields.
            NavigationPage.SetHasBackButton(this, GoBackBehaviour == GoBackBehaviour.Enabled);
            NavigationPage.SetBackButtonTitle(this, "");
        }

        protected override bool OnBackButtonPressed()
        {
            // The hardware press is always consumed, and any navigation runs later on the main
            // thread through OnBack.
            Device.BeginInvokeOnMainThread(async () => { await OnBack(); });

            return true;
        }

        public virtual async Task<bool> OnBack()
        {
            // Disabled pages report the press as handled without popping, so back does nothing.
            if (GoBackBehaviour == GoBackBehaviour.Disabled)
            {
                return true;
            }

            var navService = DependencyService.Resolve<INavigationService>();

            await navService.Pop(TransitionType.SlideFromRight);
            return true;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            (BindingContext as INotifiedOfViewAppearition)?.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // A Disabled page still on top of the stack skips both the view model's OnDisappearing
            // and the base call.
            if (Navigation.NavigationStack.Any() && Navigation.NavigationStack.Last() == this && GoBackBehaviour == GoBackBehaviour.Disabled)
            {
                return;
            }

            (BindingContext as INotifiedOfViewAppearition)?.OnDisappearing();

            base.OnDisappearing();
        }
    }
}
