using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditPrinterView
    {
        /// <summary>
        /// Builds the compiled XAML layout; named elements exist only after this call.
        /// </summary>
        public AddEditPrinterView()
        {
            InitializeComponent();
        }
    }
}
