/*
 * Xamarin.Forms list cell whose content is declared in XAML that is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuItemViewCell : ViewCell
    {
        public MenuItemViewCell()
        {
            // Builds the XAML-declared views; without this call the cell stays empty.
            InitializeComponent();
        }
    }
}
