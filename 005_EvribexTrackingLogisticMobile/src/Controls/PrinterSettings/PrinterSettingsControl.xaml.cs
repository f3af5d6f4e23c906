/*
 * Code-behind for a XAML-compiled content view; its constructor only builds the layout defined in
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Controls.PrinterSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrinterSettingsControl : ContentView
    {
        public PrinterSettingsControl()
        {
            InitializeComponent();
        }
    }
}
