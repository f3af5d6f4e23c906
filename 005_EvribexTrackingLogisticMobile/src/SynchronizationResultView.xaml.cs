/*
 * Code-behind for a compiled XAML page that builds its layout, keeps content inside the iOS safe
 * area and reports no go-back behaviour.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SynchronizationResultView : Views.BaseContentPage
	{
		public SynchronizationResultView()
		{
			InitializeComponent();
			// Pads content clear of the iOS notch and home indicator; other platforms ignore it.
			On<iOS>().SetUseSafeArea(true);
		}

		protected override Enums.GoBackBehaviour GoBackBehaviour => Enums.GoBackBehaviour.None;
	}
}
