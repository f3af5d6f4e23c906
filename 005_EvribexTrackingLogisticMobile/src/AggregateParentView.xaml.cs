/*
 * Page code-behind that turns on the iOS safe area, always prompts before going back, and passes
 * scan-field taps to the bound view model, logging and rethrowing any failure.
 */
using System;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Views;
using Serilog;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AggregateParentView : BaseContentPage
    {
        public AggregateParentView()
        {
            InitializeComponent();
            // Keeps content inside the iOS safe-area insets.
            Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(On<Xamarin.Forms.PlatformConfiguration.iOS>(), true);
        }

        protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.AlwaysPrompt;

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected virtual void OnScanFieldTapped(object sender, EventArgs e)
        {
            try
            {
                // A missing or differently typed binding context makes the tap a no-op.
                if (!(BindingContext is AggregateParentViewModel vm)) return;
                vm.DoScanCommand();
            }
            catch (Exception ex)
            {
                // Logs with the runtime type name, then wraps and rethrows so the caller still
                // sees the failure.
                Log.Error(ex, GetType().Name + ":OnScanFieldTapped");
                throw new Exception("OnScanFieldTapped error!", ex);
            }
        }
    }
}
