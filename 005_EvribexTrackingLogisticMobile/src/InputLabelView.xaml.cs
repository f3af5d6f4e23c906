/*
 * Label control whose XAML is compiled at build time; the constructor only loads that markup.
 */
using Evribex.Tracking.Logistic.Mobile.UI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputLabelView : UserControl
    {
        public InputLabelView()
        {
            this.InitializeComponent();
        }
    }
}
