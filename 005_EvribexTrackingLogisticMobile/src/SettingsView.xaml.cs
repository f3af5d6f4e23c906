/*
 * A settings page that asks the view model to confirm discarding changes before going back, and
 * rebuilds its list of printer controls each time it appears. Each printer control is bound to one
 * printer, and tapping it sends that printer's Id to the view model's edit command.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Views;
using Evribex.Tracking.Logistic.Mobile.Controls.PrinterSettings;
using Evribex.Tracking.Logistic.Mobile.Framework.Application.Printer;
using Evribex.Tracking.Logistic.Mobile.UI;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : BaseContentPage
    {
        public SettingsView()
        {
            InitializeComponent();
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }

        /// <summary>
        /// Lets OnBack below take over back navigation.
        /// </summary>
        protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.OverrideBehaviour;

        public override async Task<bool> OnBack()
        {
            if (BindingContext is SettingsViewModel viewModel)
            {
                // The confirmation runs later on the main thread, so the page is popped to root
                // only when the user agrees to undo changes.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (await viewModel.ConfirmUndoChanges())
                    {
                        await DependencyService.Resolve<INavigationService>().PopToRoot();
                    }                    
                });
                // Returning true before the confirmation finishes reports the back request as
                // handled.
                return true;
            }
            else
                return await base.OnBack();
        }   

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (this.BindingContext is SettingsViewModel viewModel)
            {
                // Clearing first keeps repeated appearances from adding duplicate printer
                // controls.
                this.PrinterSettings.Children.Clear();

                foreach (IPrinter printer in viewModel.Printers)
                {
                    var gesture = new TapGestureRecognizer();
                    gesture.Command = viewModel.EditPrinterCommand;
                    gesture.CommandParameter = printer.Id;

                    var setting = new PrinterSettingsControl()
                    {
                        BindingContext = printer
                    };
                    setting.GestureRecognizers.Add(gesture);
                    this.PrinterSettings.Children.Add(setting);
                }
            }
        }
    }
}
