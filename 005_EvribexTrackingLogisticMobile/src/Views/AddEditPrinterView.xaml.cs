/*
 * Code-behind for a modal printer page that, whenever a picker gains focus, asks the bound printer
 * view model to rediscover printers if its filter has changed.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Evribex.Tracking.Logistic.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditPrinterView : BaseContentPage
    {
        public AddEditPrinterView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Back navigation for this page is handled as a modal page.
        /// </summary>
        protected override GoBackBehaviour GoBackBehaviour
        {
            get
            {
                return GoBackBehaviour.ModalPage;
            }
        }
        private void Picker_Focused(object sender, FocusEventArgs e)
        {
            // Focus events from controls other than pickers are ignored.
            if (!(sender is Picker))
            {
                return;
            }
            // The as-cast yields null when the binding context is unset or of another type, and
            // then nothing happens.
            PrinterViewModel printerViewModel = BindingContext as PrinterViewModel;
            if (printerViewModel != null && printerViewModel.FilterChanged)
            {
                printerViewModel.DiscoverPrinters();
            }
        }
    }
}
