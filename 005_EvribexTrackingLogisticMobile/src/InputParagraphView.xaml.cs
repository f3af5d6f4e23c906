/*
 * Code-behind for a XAML-compiled control whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputParagraphView : UI.UserControl
    {
        public InputParagraphView()
        {
            // Builds the elements declared in the paired XAML; without this call the view is
            // empty.
            InitializeComponent();
        }
    }
}
