/*
 * Builds the scan screen's title bar and counter display from named bindings.
 */
using Evribex.Tracking.Logistic.Mobile.Views;
using Xamarin.Forms;

namespace Evribex.Tracking.Logistic.Mobile
{
	public partial class ScanOperationView : BaseContentPage
	{
		/// <summary>
		/// Children of the counter layout bind against CodeCounter, not the page's context.
		/// </summary>
		private void InitializeComponent()
		{
			var screenNameLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			screenNameLabel.SetBinding(Label.TextProperty, "ScreenName");

			KeyboardButton = new ImageButton { BackgroundColor = Color.Transparent };
			KeyboardButton.SetBinding(ImageButton.CommandProperty, "IntroduceCodeManuallyCommand");
			KeyboardButton.SetBinding(ImageButton.SourceProperty, "KeyboardImage");
			KeyboardButton.SetBinding(VisualElement.IsVisibleProperty, "IsManualCodeInputVisible");

			CancelButton = new ImageButton { BackgroundColor = Color.Transparent };
			CancelButton.SetBinding(ImageButton.CommandProperty, "CancelCommand");
			CancelButton.SetBinding(ImageButton.SourceProperty, "CloseImage");

			FinishButton = new ImageButton { BackgroundColor = Color.Transparent };
			FinishButton.SetBinding(ImageButton.CommandProperty, "FinishCommand");
			FinishButton.SetBinding(ImageButton.SourceProperty, "CheckImage");

			var scanButton = new ImageButton { BackgroundColor = Color.Transparent };
			scanButton.SetBinding(ImageButton.CommandProperty, "ScanCommand");
			scanButton.SetBinding(ImageButton.SourceProperty, "ScanImage");
			scanButton.SetBinding(VisualElement.IsVisibleProperty, "IsScanButtonVisible");

			DeleteButton = new ImageButton { BackgroundColor = Color.Transparent };
			DeleteButton.SetBinding(ImageButton.CommandProperty, "ToolbarDeleteCommand");
			DeleteButton.SetBinding(ImageButton.SourceProperty, "DeleteImage");

			var titleView = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Children = { screenNameLabel, scanButton, KeyboardButton, CancelButton, FinishButton, DeleteButton }
			};
			NavigationPage.SetTitleView(this, titleView);

			var documentNumberLabel = new Label { HorizontalOptions = LayoutOptions.Center };
			documentNumberLabel.SetBinding(Label.TextProperty, "CurrentDocumentNumber");
			documentNumberLabel.SetBinding(VisualElement.IsVisibleProperty, "CodeCounter.HasInfo");

			var helpLabel = new Label { HorizontalTextAlignment = TextAlignment.Center };
			helpLabel.SetBinding(Label.TextProperty, "ScanOperationHelp");

			var palletsLabel = new Label { HorizontalOptions = LayoutOptions.Center };
			palletsLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCounterByPalletVisible");
			palletsLabel.SetBinding(Label.TextProperty, "CodeCounterPalletsValue");

			var casesLabel = new Label { HorizontalOptions = LayoutOptions.Center };
			casesLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCounterByCaseVisible");
			casesLabel.SetBinding(Label.TextProperty, "OrderedCasesValue");
			casesLabel.SetBinding(Label.TextColorProperty, "CodeCounterCasesFontColor");

			var bundlesLabel = new Label { HorizontalOptions = LayoutOptions.Center };
			bundlesLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCounterByBundleVisible");
			bundlesLabel.SetBinding(Label.TextProperty, "OrderedBundlesValue");
			bundlesLabel.SetBinding(Label.TextColorProperty, "CodeCounterBundlesFontColor");

			var packsLabel = new Label { HorizontalOptions = LayoutOptions.Center };
			packsLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCounterByPackVisible");
			packsLabel.SetBinding(Label.TextProperty, "OrderedPacksValue");
			packsLabel.SetBinding(Label.TextColorProperty, "CodeCounterUnitsFontColor");

			var undeterminedLabel = new Label { HorizontalOptions = LayoutOptions.Center };
			undeterminedLabel.SetBinding(VisualElement.IsVisibleProperty, "HasUndetermined");
			undeterminedLabel.SetBinding(Label.TextProperty, "CodeCounterUndeterminedValue");

			var counterLabel = new Label { HorizontalOptions = LayoutOptions.Center };
			counterLabel.SetBinding(Label.FontSizeProperty, "CodeCounterFontSize");
			counterLabel.SetBinding(Label.TextProperty, "CodeCounterValue");
			counterLabel.SetBinding(Label.TextColorProperty, "CodeCounterFontColor");

			var expectedSeparator = new BoxView
			{
				HeightRequest = 1,
				Color = Color.Gray,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			expectedSeparator.SetBinding(VisualElement.IsVisibleProperty, "ShowCodeCounterExpected");

			var expectedLabel = new Label { HorizontalOptions = LayoutOptions.Center };
			expectedLabel.SetBinding(Label.TextProperty, "CodeCounterExpectedValue");
			expectedLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowCodeCounterExpected");

			var counterLayout = new StackLayout
			{
				Children =
				{
					palletsLabel,
					casesLabel,
					bundlesLabel,
					packsLabel,
					undeterminedLabel,
					counterLabel,
					expectedSeparator,
					expectedLabel
				}
			};
			counterLayout.SetBinding(BindableObject.BindingContextProperty, "CodeCounter");
			counterLayout.SetBinding(VisualElement.IsVisibleProperty, "HasInfo");

			var scanToAddSwitch = new Switch { HorizontalOptions = LayoutOptions.Center };
			scanToAddSwitch.SetBinding(Switch.IsToggledProperty, "ScanToAdd");

			var codeList = new CodeCounterView();
			codeList.SetBinding(BindableObject.BindingContextProperty, "CodeCounter");
			Content = new StackLayout
			{
				Children = { documentNumberLabel, helpLabel, counterLayout, scanToAddSwitch, codeList }
			};
		}
	}
}
