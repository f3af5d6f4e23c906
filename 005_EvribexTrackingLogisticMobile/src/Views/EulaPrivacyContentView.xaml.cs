/*
 * Code-behind for a Xamarin.Forms content view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EulaPrivacyContentView : ContentView
    {
        public EulaPrivacyContentView()
        {
            // Builds the XAML-defined content, which must happen before any child element is
            // accessed.
            InitializeComponent();
        }
    }
}
