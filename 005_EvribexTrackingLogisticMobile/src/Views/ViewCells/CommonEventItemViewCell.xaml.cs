/*
 * Code-behind for a list view cell whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommonEventItemViewCell
    {
        public CommonEventItemViewCell()
        {
            // Builds the cell's controls from the XAML; without this call the cell stays empty.
            InitializeComponent();
        }
    }
}
