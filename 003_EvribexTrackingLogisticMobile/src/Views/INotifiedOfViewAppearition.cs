/*
 * Lets a binding context learn when its BaseContentPage appears or disappears.
 */
namespace Evribex.Tracking.Logistic.Mobile.Views
{
    public interface INotifiedOfViewAppearition
    {
        void OnAppearing();

        void OnDisappearing();
    }
}
