/*
 * Hands the page's appearing and disappearing events to PopUpLifeCycle, each time with a new
 * ResultInformation whose View is this page.
 */
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.Views;
using System;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    public partial class SynchronizationResultView : BaseContentPage
	{
        protected override void OnAppearing()
        {
            try
            {
                ResultInformation result = new ResultInformation() { View = this };
                PopUpLifeCycle.WhenPageAppearing(this, result);
            }
            catch (Exception ex)
            {
                // The base appearing handler is called only on this path, after the error is
                // logged.
                Debug.WriteLine($"An error occured when trying to handle the Appearing event on a SynchronizationResultView. Details: {ex}");
                base.OnAppearing();
            }
        }

        protected override void OnDisappearing()
        {
            // This call has no try/catch, so an exception from it reaches the caller.
            ResultInformation result = new ResultInformation() { View = this };
            PopUpLifeCycle.WhenPageDisappearing(this, result);
        }
    }
}
