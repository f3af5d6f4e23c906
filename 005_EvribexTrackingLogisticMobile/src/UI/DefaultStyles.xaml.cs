/*
 * Code-behind for a Xamarin.Forms page whose constructor only loads its XAML-declared content via
 * InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Evribex.Tracking.Logistic.Mobile.UI {
    public partial class DefaultStyles : global::Xamarin.Forms.ContentPage {
        public DefaultStyles() {
            InitializeComponent();
        }
    }
}
