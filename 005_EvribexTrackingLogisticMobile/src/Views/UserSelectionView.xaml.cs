/*
 * Code-behind for a Xamarin.Forms view whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class UserSelectionView : ContentView
	{
		public UserSelectionView ()
		{
			// Builds the elements declared in XAML; without this call the view stays empty.
			InitializeComponent ();
		}
	}
}
