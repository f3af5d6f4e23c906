using System;
using Microsoft.Extensions.Logging;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Services;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Evribex.Tracking.Logistic.Mobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace Evribex.Tracking.Logistic.Mobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MenuView : BaseContentPage
	{
		private readonly INavigationService _navigationService;
		private readonly ILogger logger;
		private readonly EnrollmentService enrollmentService;

		public MenuView(INavigationService navigationService, 
						ILogger<MenuView> logger,
						EnrollmentService enrollmentService)
		{
			_navigationService = navigationService;
			this.logger = logger;
			this.enrollmentService = enrollmentService;

			InitializeComponent();

			On<iOS>().SetUseSafeArea(true);

			((Xamarin.Forms.Page)On<iOS>().Element).BackgroundColor = Color.FromHex("#e0e0e0");
		}

		protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.GoHome;

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// menu page MUST hold a MenuViewModel as Binding Context
			var viewModel = this.BindingContext as MenuViewModel;

			// Checked before the try block, so the finally below never dereferences a null view
			// model.
			if (viewModel == null)
			{
				throw new Exception("Binding context must be an instance of MenuViewModel");
			}

			try
			{
				// Check is device enrolled & activated, otherwise, redirect to enrollment screen
				if (enrollmentService.IsDeviceEnrolled() == false)
				{
					// Only the navigation is deferred; migration, sync and the login check below
					// are skipped for an unenrolled device.
					Device.BeginInvokeOnMainThread(async () =>
					{
						this.enrollmentService.ClearAllData(true);
						await this._navigationService.Push<DeviceEnrollmentViewModel>();
					});
					return;
				}
				else
				{
					viewModel.IsDeviceEnrolled = true;
					viewModel.RefreshMenuItems(true);
					viewModel.UpdateScannerInformation();

					// Because this screen is determined for events list navigation, when close this view, this flag must clear
					viewModel.IsOpeningEventList = false;

					viewModel.AppFooter.UpdateFooterDetails(App.Current.Context.LastSynchronizationResults);
					viewModel.StartTimers();
				}

				// If there are new versions, start migration
				await viewModel.PerformMigrationStep();

				// Every time user returns to main menu, we must calculate the number of unsent events,
				// so the number is always updated
				await viewModel.SyncAfterEvent();

				MessagingCenter.Send<object, bool>(this, "LiveNotificationCanSynchronize", true);

				if (App.Current.Context.DeviceSettings.LoginRequired && App.Current.Context.CurrentActiveUser == null)
				{
					ForceLogout();
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, nameof(MenuView) + ":" + nameof(OnAppearing));
				// Rethrown after logging so the failure is not swallowed here.
				throw;
			}
			finally
			{
				// Runs even when a step above throws, so the menu is re-enabled on every path
				// inside the try. It is never reached when the context check fails.
				MessagingCenter.Send<DynamicMenuViewModel, bool>(viewModel.Menu, "EnableMenu", true);
			}
		}

		protected override void OnDisappearing()
		{
			try
			{
				base.OnDisappearing();

				// Pairs with the send in OnAppearing, so live synchronization is allowed only
				// while this page is shown.
				MessagingCenter.Send<object, bool>(this, "LiveNotificationCanSynchronize", false);

				var viewModel = (MenuViewModel)BindingContext;
				viewModel?.StopTimers();
			}
			catch (Exception ex)
			{
				logger.LogError(ex, nameof(MenuView) + ":" + nameof(OnDisappearing));
				throw;
			}
		}

		private void Logout()
		{
			if (this.BindingContext is not MenuViewModel)
			{
				return;
			}

			// Nothing to log out when login is optional or nobody is signed in.
			if (App.Current.Context.DeviceSettings.LoginRequired == false
				|| App.Current.Context.CurrentActiveUser == null)
			{
				return;
			}

			this.logger.LogInformation($"{nameof(MenuView)}:{nameof(Logout)} is executed");

			this.ForceLogout();
		}

		private async void ForceLogout()
		{
			// Prevents stacking a second login page when the menu reappears while a modal is
			// already shown.
			if (this._navigationService.IsModalOpen())
			{
				return;
			}

			await this._navigationService.PushModal<LogInOutViewModel>();
		}
	}
}
