/*
 * List cell whose views come from its XAML markup, which is compiled at build time.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Views.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubmenuItemViewCell : ViewCell
    {
        public SubmenuItemViewCell()
        {
            // Creates the views declared in XAML; must run before any of them are touched.
            InitializeComponent();
        }
    }
}
