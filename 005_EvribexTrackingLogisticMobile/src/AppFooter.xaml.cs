/*
 * Defines a content view whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AppFooter : ContentView
{
    public AppFooter()
    {
        // Builds the XAML-declared children; named elements exist only after this call.
        InitializeComponent();
    }
}
