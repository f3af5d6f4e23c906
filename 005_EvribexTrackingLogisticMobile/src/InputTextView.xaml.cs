/*
 * Code-behind for a XAML-compiled user control; its constructor only loads the markup's content.
 */
using Evribex.Tracking.Logistic.Mobile.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputTextView : UserControl
    {
        public InputTextView()
        {
            // Named XAML elements stay unassigned until this call runs.
            InitializeComponent();
        }
    }
}
