/*
 * Code-behind for the camera scanning page. The constructor broadcasts a message so that a
 * subscriber can set StartScanningCallback, and each time the page appears it hands the camera
 * view's ScannerLayout to that callback. Stopping halts the IScanner and pops the page; on virtual
 * devices, typed text can first be sent as a simulated code.
 */
namespace Evribex.Tracking.Logistic.Mobile.Views
{
	using System;
	using Framework.Scanner;
	using Enums;
	using UI;
	using Xamarin.Forms;
	using Xamarin.Forms.PlatformConfiguration;
	using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
	using Xamarin.Forms.Xaml;
	using Xamarin.Essentials;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CameraScannerPage
	{
		public const string SetupStartScanningCallback = nameof(SetupStartScanningCallback);

		private bool isStopScanning;

		public CameraScannerView CameraScannerView { get; private set; }

		public Action<object> StartScanningCallback { get; set; }

		public CameraScannerPage()
		{
			InitializeComponent();

			// MessagingCenter delivers this at once, so a subscriber can set the callback before
			// OnAppearing invokes it.
			MessagingCenter.Send(this, SetupStartScanningCallback);

			On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

			SimulateLayout.IsVisible = DeviceInfo.DeviceType == DeviceType.Virtual;
		}

		protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.ConfirmAndGoBack;

		protected override void OnAppearing()
		{
			base.OnAppearing();

			if (this.CameraScannerView == null)
			{
				this.CameraScannerView = new CameraScannerView();

				// At index 0 the camera view is the first child of GridCamera, so later children
				// in the same cell draw over it.
				GridCamera.Children.Insert(0, this.CameraScannerView);
			}

			StartScanningCallback?.Invoke(this.CameraScannerView.ScannerLayout);
		}

		private async void stopScanning(object sender, EventArgs e)
		{
			// The flag blocks a second stop while the pop is awaited, and finally clears it even
			// when stopping or navigation throws.
			if (isStopScanning)
			{
				return;
			}

			isStopScanning = true;

			try
            {
				var scanner = DependencyService.Resolve<IScanner>();

				scanner.StopScanning();

				var navigationService = DependencyService.Resolve<INavigationService>();

				if (navigationService.CurrentPage == this)
				{
					await navigationService.Pop(TransitionType.Dismiss);
				}
			}
            finally
            {
				isStopScanning = false;
			}
		}

		private void sendSimulatorCode(object sender, EventArgs e)
		{
			var scanner = DependencyService.Resolve<IScanner>();

			scanner.SendSimulatorCode(SimulatedCode.Text);

			this.stopScanning(sender, e);
		}
	}
}
