/*
 * Builds the About page entirely in code: a scrolling grid of four stacked sections (tracking and
 * device info with database counts, stock database, scanner details, next sync time) above a
 * bottom grid holding two feedback buttons, a logo, the about text and a link span whose tap runs
 * ShowEulaPrivacyCommand. Captions are translated once at build time, while values, visibility and
 * commands are bound by path. Those bound values only appear once a binding context supplying the
 * paths is set. The helpers share one pattern: resolve a style or translation, place the view in a
 * grid row and column, then bind.
 */
using Evribex.Tracking.Logistic.Mobile.Views;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile
{
	public partial class AboutView : BaseContentPage
	{
		/// <summary>
		/// Builds the page in code; every value label binds by path against the page's binding
		/// context.
		/// </summary>
		private void InitializeComponent()
		{
			Title = Translate("About_Title");
			Style = (Style)GetResource("StandardPage");

			var infoGrid = new Grid { VerticalOptions = LayoutOptions.FillAndExpand };
			AddAutoRows(infoGrid, 4);

			var headerLayout = new StackLayout
			{
				Padding = new Thickness(0, 10, 0, 10),
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			headerLayout.Children.Add(new Image
			{
				HeightRequest = 40,
				Source = ImageFromConst("AboutIcon"),
				WidthRequest = 40
			});
			headerLayout.Children.Add(new Label
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Style = (Style)GetResource("TitleStyle"),
				Text = Translate("About_Title")
			});

			var trackingLayout = new StackLayout();
			Grid.SetRow(trackingLayout, 0);
			trackingLayout.Children.Add(headerLayout);
			trackingLayout.Children.Add(CreateSubTitleLabel("About_TrackingLocationCode"));
			trackingLayout.Children.Add(CreateValueLabel("TlCode"));
			trackingLayout.Children.Add(CreateSubTitleLabel("About_DeviceCode"));
			trackingLayout.Children.Add(CreateValueLabel("DeviceCode"));
			trackingLayout.Children.Add(CreateSubTitleLabel("About_AppVersion_Title"));
			trackingLayout.Children.Add(CreateValueLabel("AppVersion"));
			trackingLayout.Children.Add(CreateSubTitleLabel("About_DatabaseVersion_Title"));
			trackingLayout.Children.Add(CreateValueLabel("DatabaseVersion"));
			trackingLayout.Children.Add(CreateSubTitleLabel("About_TrackingDatabase_Title"));

			var trackingDatabaseGrid = new Grid();
			AddStarColumns(trackingDatabaseGrid, 2);
			AddAutoRows(trackingDatabaseGrid, 3);
			AddGridEntry(trackingDatabaseGrid, 0, "About_DatabaseSize", "DatabaseSize");
			AddGridEntry(trackingDatabaseGrid, 1, "About_TotalBusinessEntities_Title", "TotalBusinessEntities");
			AddGridEntry(trackingDatabaseGrid, 2, "About_TotalProducts_Title", "TotalProducts");
			trackingLayout.Children.Add(trackingDatabaseGrid);
			infoGrid.Children.Add(trackingLayout);

			var stockLayout = new StackLayout();
			Grid.SetRow(stockLayout, 1);
			stockLayout.SetBinding(VisualElement.IsVisibleProperty, "StockEnabled");
			stockLayout.Children.Add(CreateSubTitleLabel("About_StockDatabase_Title"));

			var stockDatabaseGrid = new Grid();
			AddStarColumns(stockDatabaseGrid, 2);
			AddAutoRows(stockDatabaseGrid, 3);
			AddGridEntry(stockDatabaseGrid, 0, "About_DatabaseSize", "StockDatabaseSize");
			AddGridEntry(stockDatabaseGrid, 2, "About_StockItemsLastSyncDate", "StockSyncDate");
			stockLayout.Children.Add(stockDatabaseGrid);
			infoGrid.Children.Add(stockLayout);

			var scannerLayout = new StackLayout();
			Grid.SetRow(scannerLayout, 2);
			scannerLayout.SetBinding(VisualElement.IsVisibleProperty, "HasScannerDescriptor");
			scannerLayout.Children.Add(CreateSubTitleLabel("Settings_ScanningEngine"));
			scannerLayout.Children.Add(CreateValueLabel("ScannerDescriptor.Model"));
			scannerLayout.Children.Add(CreateValueLabel("ScannerDescriptor.Firmware"));
			scannerLayout.Children.Add(CreateValueLabel("ScannerDescriptor.SerialNumber"));
			scannerLayout.Children.Add(CreateValueLabel("ScannerDescriptor.SDKVersion"));
			scannerLayout.Children.Add(CreateSubTitleLabel("Settings_AppFeatures"));
			scannerLayout.Children.Add(CreateValueLabel("ActiveFeatures"));
			infoGrid.Children.Add(scannerLayout);

			var syncLayout = new StackLayout();
			Grid.SetRow(syncLayout, 3);
			syncLayout.SetBinding(VisualElement.IsVisibleProperty, "NextAutomatedSyncAtVisible");
			var syncTitleLabel = CreateSubTitleLabel("About_SpecifiedSyncTimeTitle");
			syncTitleLabel.Margin = new Thickness(0, 10, 0, 0);
			syncLayout.Children.Add(syncTitleLabel);
			var syncTimeLabel = new Label { Style = (Style)GetResource("ContentStyle") };
			syncTimeLabel.SetBinding(Label.TextProperty, "SpecifiedSyncTime");
			syncLayout.Children.Add(syncTimeLabel);
			infoGrid.Children.Add(syncLayout);

			var scrollView = new ScrollView
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(5, 0, 5, 0),
				Content = infoGrid
			};

			var bottomGrid = new Grid
			{
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Padding = new Thickness(5, 0, 5, 0)
			};
			AddStarColumns(bottomGrid, 2);
			AddAutoRows(bottomGrid, 4);
			bottomGrid.Children.Add(CreateFeedbackButton(0, "SendFeedbackCommand", "About_Feedback"));
			bottomGrid.Children.Add(CreateFeedbackButton(1, "SendFullFeedbackCommand", "About_FeedbackWithDb"));

			var logoImage = new Image
			{
				Source = ImageFromConst("AboutLogo"),
				HeightRequest = 40,
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetColumn(logoImage, 0);
			Grid.SetRow(logoImage, 2);
			bottomGrid.Children.Add(logoImage);

			var aboutTextLabel = new Label
			{
				Style = (Style)GetResource("ContentStyle"),
				Text = Translate("About_Text"),
				VerticalOptions = LayoutOptions.End,
				HorizontalOptions = LayoutOptions.Center
			};
			Grid.SetColumn(aboutTextLabel, 0);
			Grid.SetRow(aboutTextLabel, 3);
			bottomGrid.Children.Add(aboutTextLabel);

			var eulaSpan = new Span
			{
				Text = Translate("EulaPrivacyPolicy_ShowScreen"),
				Style = (Style)GetResource("SpanContentStyleSmallLink")
			};
			var eulaTap = new TapGestureRecognizer();
			eulaTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShowEulaPrivacyCommand");
			eulaSpan.GestureRecognizers.Add(eulaTap);
			var eulaText = new FormattedString();
			eulaText.Spans.Add(eulaSpan);

			var eulaLabel = new Label
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.End,
				Margin = new Thickness(0, 0, 5, 0),
				FormattedText = eulaText
			};
			Grid.SetRow(eulaLabel, 3);
			Grid.SetColumn(eulaLabel, 1);
			bottomGrid.Children.Add(eulaLabel);

			var rootLayout = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
			rootLayout.Children.Add(scrollView);
			rootLayout.Children.Add(bottomGrid);
			Content = rootLayout;
		}

		private Label CreateSubTitleLabel(string textKey)
		{
			return new Label
			{
				Style = (Style)GetResource("SubTitleStyle"),
				Text = Translate(textKey)
			};
		}

		/// <summary>
		/// Static because it touches no page state. The label gets no source of its own, so the
		/// path resolves against the binding context inherited from the page, and it may be dotted,
		/// such as ScannerDescriptor.Model.
		/// </summary>
		private static Label CreateValueLabel(string path)
		{
			var label = new Label { TextColor = Color.Gray };
			label.SetBinding(Label.TextProperty, path);
			return label;
		}

		/// <summary>
		/// Caption goes in column 0 and the bound value in column 1 of the given row; the grid
		/// needs two columns and enough rows first.
		/// </summary>
		private static void AddGridEntry(Grid grid, int row, string captionKey, string valuePath)
		{
			var captionLabel = new Label
			{
				Text = Translate(captionKey),
				TextColor = Color.Gray,
				HorizontalOptions = LayoutOptions.StartAndExpand
			};
			Grid.SetColumn(captionLabel, 0);
			Grid.SetRow(captionLabel, row);
			grid.Children.Add(captionLabel);

			var valueLabel = new Label
			{
				TextColor = Color.Gray,
				HorizontalOptions = LayoutOptions.End
			};
			valueLabel.SetBinding(Label.TextProperty, valuePath);
			Grid.SetColumn(valueLabel, 1);
			Grid.SetRow(valueLabel, row);
			grid.Children.Add(valueLabel);
		}

		/// <summary>
		/// Feedback buttons take rows 0 and 1 of bottomGrid, leaving rows 2 and 3 for the logo, the
		/// about text and the link label.
		/// </summary>
		private Button CreateFeedbackButton(int row, string commandPath, string textKey)
		{
			var button = new Button
			{
				Style = (Style)GetResource("BottomPrimaryButton"),
				Text = Translate(textKey),
				VerticalOptions = LayoutOptions.End
			};
			Grid.SetRow(button, row);
			// Spans both star columns so each feedback button takes the full width of its row.
			Grid.SetColumnSpan(button, 2);
			button.SetBinding(Button.CommandProperty, commandPath);
			return button;
		}

		private static void AddAutoRows(Grid grid, int count)
		{
			for (var i = 0; i < count; i++)
			{
				grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			}
		}

		/// <summary>
		/// Equal star widths split the grid evenly, so two columns each get half the width.
		/// </summary>
		private static void AddStarColumns(Grid grid, int count)
		{
			for (var i = 0; i < count; i++)
			{
				grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			}
		}

		private static string Translate(string key)
		{
			// ProvideValue is called with a null service provider, so this only works while the
			// extension ignores its provider argument.
			return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
		}

		private static ImageSource ImageFromConst(string source)
		{
			return (ImageSource)((IMarkupExtension)new ImageResourceFromImageConstExtension { Source = source }).ProvideValue(null);
		}

		/// <summary>
		/// Looks in the page's own resources first, then falls back to the application resources; a
		/// key missing from both makes the indexer throw rather than return null.
		/// </summary>
		private object GetResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return value;
			}

			return Xamarin.Forms.Application.Current.Resources[key];
		}
	}
}
