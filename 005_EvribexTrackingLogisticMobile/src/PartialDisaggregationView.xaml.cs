/*
 * Hosts the partial disaggregation screen: tapping the scan field runs the bound
 * PartialDisaggregationViewModel's scan command, and going back returns to the previous page.
 */
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Evribex.Tracking.Logistic.Mobile.Views;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PartialDisaggregationView : BaseContentPage
	{
		public PartialDisaggregationView()
		{
			InitializeComponent();
		}

		protected override GoBackBehaviour GoBackBehaviour => GoBackBehaviour.GoBack;

		protected virtual void OnScanFieldTapped(object sender, EventArgs e)
		{
			try
			{
				var viewModel = this.BindingContext as PartialDisaggregationViewModel;

				// A missing or different binding context makes the tap do nothing.
				if (viewModel == null)
				{
					return;
				}

				viewModel.DoScanCommand();
			}
			catch (Exception e2)
			{
				Serilog.Log.Error(e2, GetType().Name + ":OnScanFieldTapped");
				// The error is logged first, then rethrown wrapped with the original as inner
				// exception.
				throw new Exception("OnScanFieldTapped error!", e2);
			}
		}
	}
}
