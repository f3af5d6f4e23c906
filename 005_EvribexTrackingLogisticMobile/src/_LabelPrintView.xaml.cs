/*
 * Code-behind for a label-printing page that enables the iOS safe area, hands back navigation to a
 * bound LabelPrintViewModel when one is present, and shows a copies warning when the picker
 * selects more than one.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Views;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelPrintView : BaseContentPage
    {
        public LabelPrintView()
        {
            InitializeComponent();
            On<iOS>().SetUseSafeArea(true);
        }

        protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.NavigateBack;

        public override async Task<bool> OnBack()
        {
            var viewModel = BindingContext as LabelPrintViewModel;
            if (viewModel == null)
            {
                // Without that view model, the base page decides how back navigation proceeds.
                return await base.OnBack();
            }

            viewModel.DoBack();
            // Reports true after DoBack, whatever DoBack itself does.
            return true;
        }

        private void Picker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            var picker = sender as Xamarin.Forms.Picker;
            if (picker == null) return;

            var value = picker.SelectedItem as int?;
            // A non-int item, no selection or zero leaves the warning as it was, so going from 3
            // to 0 keeps it shown.
            if (value == null || value == 0) return;

            // For example, 1 hides the warning and 2 shows it.
            NumberOfCopiesWarningMessage.IsVisible = value > 1;
        }
    }
}
