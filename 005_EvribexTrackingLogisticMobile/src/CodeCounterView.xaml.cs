/*
 * Code-behind for a user control compiled from XAML, whose constructor only loads the markup
 * layout.
 */
using Xamarin.Forms.Xaml;
using UserControl = Evribex.Tracking.Logistic.Mobile.UI.UserControl;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CodeCounterView : UserControl
    {
        public CodeCounterView()
        {
            // Builds the elements declared in XAML; named child elements are null until this runs.
            InitializeComponent();
        }
    }
}
