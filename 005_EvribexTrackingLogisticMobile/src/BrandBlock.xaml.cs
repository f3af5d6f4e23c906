/*
 * Reusable Xamarin.Forms view whose content comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrandBlock : ContentView
    {
        /// <summary>
        /// Without InitializeComponent the XAML-defined children never load.
        /// </summary>
        public BrandBlock() => this.InitializeComponent();
    }
}
