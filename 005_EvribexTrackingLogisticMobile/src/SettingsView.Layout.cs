/*
 * Builds the settings page in code: a title bar with cancel and finish buttons, then a scrolling
 * column of pickers, check boxes and action buttons. These are bound two-way or by command to the
 * binding context, with captions translated once at build time.
 */
using Button = Xamarin.Forms.Button;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evribex.Tracking.Logistic.Mobile.UI;

namespace Evribex.Tracking.Logistic.Mobile
{
	public partial class SettingsView : global::Evribex.Tracking.Logistic.Mobile.Views.BaseContentPage
	{
		/// <summary>
		/// Set during InitializeComponent, so null until it has run.
		/// </summary>
		private StackLayout PrinterSettings;
		private Entry CameraNetworkAddressEntry;
		private CheckBox cbDoubleScanNotif;

		private void InitializeComponent()
		{
			Style = FindStyle("StandardPage");

			// Title bar
			var titleLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				HeightRequest = 48.0,
				WidthRequest = 350.0,
				Spacing = 0.0
			};

			var titleLabel = new Label
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = Translate("Settings_Title"),
				Style = FindStyle("PageTitleStyle")
			};
			titleLayout.Children.Add(titleLabel);

			var cancelButton = new ImageButton { HorizontalOptions = LayoutOptions.End };
			cancelButton.SetBinding(ImageButton.CommandProperty, new Binding("CancelCommand"));
			cancelButton.SetBinding(ImageButton.SourceProperty, new Binding("CloseImage"));
			cancelButton.BackgroundColor = Color.Transparent;
			titleLayout.Children.Add(cancelButton);

			var finishButton = new ImageButton { HorizontalOptions = LayoutOptions.End };
			finishButton.SetBinding(ImageButton.CommandProperty, new Binding("FinishCommand"));
			finishButton.SetBinding(ImageButton.SourceProperty, new Binding("CheckImage"));
			finishButton.BackgroundColor = Color.Transparent;
			titleLayout.Children.Add(finishButton);

			NavigationPage.SetTitleView(this, titleLayout);

			// Content
			var scroll = new ScrollView { Padding = new Thickness(5.0) };
			var stack = new StackLayout { Orientation = StackOrientation.Vertical };

			// Language
			stack.Children.Add(new Label
			{
				Style = FindStyle("SubTitleStyle"),
				Text = Translate("Settings_Language")
			});

			var languagePicker = new AdvancedPicker { Title = Translate("Settings_Language") };
			languagePicker.SetBinding(AdvancedPicker.ItemsSourceProperty, new Binding("LanguageList"));
			languagePicker.SetBinding(AdvancedPicker.SelectedItemProperty, new Binding("SelectedLanguage", BindingMode.TwoWay));
			stack.Children.Add(languagePicker);

			stack.Children.Add(new Grid { HeightRequest = 7.0 });

			// Scanning engine
			stack.Children.Add(new Label
			{
				Style = FindStyle("SubTitleStyle"),
				Text = Translate("Settings_ScanningEngine")
			});

			var scanEnginePicker = new AdvancedPicker { Title = Translate("Settings_ScanningEngine") };
			scanEnginePicker.SetBinding(AdvancedPicker.ItemsSourceProperty, new Binding("ScanEngineList"));
			scanEnginePicker.SetBinding(AdvancedPicker.SelectedItemProperty, new Binding("SelectedScanEngine", BindingMode.TwoWay));
			stack.Children.Add(scanEnginePicker);

			var configSpacer = new Grid { HeightRequest = 7.0 };
			configSpacer.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsConfigListAvailable"));
			stack.Children.Add(configSpacer);

			// Scan engine configuration
			var configLabel = new Label();
			configLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsConfigListAvailable"));
			configLabel.Style = FindStyle("SubTitleStyle");
			configLabel.Text = Translate("Settings_CognexConfiguration");
			stack.Children.Add(configLabel);

			var configPicker = new AdvancedPicker();
			configPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsConfigListAvailable"));
			configPicker.Title = Translate("Settings_CognexConfiguration");
			configPicker.SetBinding(AdvancedPicker.ItemsSourceProperty, new Binding("ScanEngineConfigList"));
			configPicker.SetBinding(AdvancedPicker.SelectedItemProperty, new Binding("SelectedScanEngineConfig", BindingMode.TwoWay));
			stack.Children.Add(configPicker);

			var configSpacerBottom = new Grid { HeightRequest = 7.0 };
			configSpacerBottom.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsConfigListAvailable"));
			stack.Children.Add(configSpacerBottom);

			// Camera network address
			var cameraAddressLabel = new Label();
			cameraAddressLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsIpAddressRequired"));
			cameraAddressLabel.Style = FindStyle("SubTitleStyle");
			cameraAddressLabel.Text = Translate("Settings_CameraNetworkAddress");
			stack.Children.Add(cameraAddressLabel);

			var cameraAddressEntry = new Entry();
			Grid.SetRow(cameraAddressEntry, 2);
			Grid.SetColumn(cameraAddressEntry, 0);
			cameraAddressEntry.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsIpAddressRequired"));
			cameraAddressEntry.SetBinding(Entry.TextProperty, new Binding("CameraNetworkAddress", BindingMode.TwoWay));
			stack.Children.Add(cameraAddressEntry);
			CameraNetworkAddressEntry = cameraAddressEntry;

			stack.Children.Add(new Grid { HeightRequest = 7.0 });

			// Scanning notification
			stack.Children.Add(new Label
			{
				Style = FindStyle("SubTitleStyle"),
				Text = Translate("Settings_ScanningNotification")
			});

			var notificationPicker = new AdvancedPicker { Title = Translate("Settings_ScanningNotification") };
			notificationPicker.SetBinding(AdvancedPicker.ItemsSourceProperty, new Binding("ScanNotificationList"));
			notificationPicker.SetBinding(AdvancedPicker.SelectedItemProperty, new Binding("SelectedScanNotification", BindingMode.TwoWay));
			stack.Children.Add(notificationPicker);

			// Double scan notification
			stack.Children.Add(new Label
			{
				Text = Translate("Settings_DoubleScanNotification"),
				Style = FindStyle("SubTitleStyle"),
				Margin = new Thickness(0.0, 10.0, 0.0, 0.0)
			});

			var doubleScanLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center
			};
			var doubleScanCheckBox = new CheckBox();
			doubleScanCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("DoubleScanNotificationSetting", BindingMode.TwoWay));
			doubleScanCheckBox.VerticalOptions = LayoutOptions.Center;
			doubleScanLayout.Children.Add(doubleScanCheckBox);
			doubleScanLayout.Children.Add(new Label
			{
				Text = Translate("Settings_DoubleScanNotificationInfo"),
				VerticalOptions = LayoutOptions.Center
			});
			stack.Children.Add(doubleScanLayout);
			cbDoubleScanNotif = doubleScanCheckBox;

			stack.Children.Add(new Grid { HeightRequest = 7.0 });

			// Screen orientation
			stack.Children.Add(new Label
			{
				Style = FindStyle("SubTitleStyle"),
				Text = Translate("Settings_ScreenOrientation")
			});

			var orientationPicker = new AdvancedPicker { Title = Translate("Settings_ScreenOrientation") };
			orientationPicker.SetBinding(AdvancedPicker.ItemsSourceProperty, new Binding("ScreenOrientationList"));
			orientationPicker.SetBinding(AdvancedPicker.SelectedItemProperty, new Binding("SelectedScreenOrientation", BindingMode.TwoWay));
			stack.Children.Add(orientationPicker);

			// Product display
			stack.Children.Add(new Label
			{
				Text = Translate("Settings_ProductDisplay"),
				Style = FindStyle("SubTitleStyle"),
				Margin = new Thickness(0.0, 10.0, 0.0, 0.0)
			});

			var hideUnitTypeLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center
			};
			var hideUnitTypeCheckBox = new CheckBox();
			hideUnitTypeCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("HideUnitTypeSetting", BindingMode.TwoWay));
			hideUnitTypeCheckBox.VerticalOptions = LayoutOptions.Center;
			hideUnitTypeLayout.Children.Add(hideUnitTypeCheckBox);
			hideUnitTypeLayout.Children.Add(new Label
			{
				Text = Translate("Settings_HideUnitType"),
				VerticalOptions = LayoutOptions.Center
			});
			stack.Children.Add(hideUnitTypeLayout);

			var codeCountingSpacer = new Grid { HeightRequest = 7.0 };
			codeCountingSpacer.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanChangeCodeCounting"));
			stack.Children.Add(codeCountingSpacer);

			// Code counting display
			var codeCountingLabel = new Label
			{
				Style = FindStyle("SubTitleStyle"),
				Text = Translate("Settings_CodeCountingDisplay")
			};
			codeCountingLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanChangeCodeCounting"));
			stack.Children.Add(codeCountingLabel);

			var codeCountingPicker = new AdvancedPicker { Title = Translate("Settings_CodeCountingDisplay") };
			codeCountingPicker.SetBinding(AdvancedPicker.ItemsSourceProperty, new Binding("CodeCountingModeList"));
			codeCountingPicker.SetBinding(AdvancedPicker.SelectedItemProperty, new Binding("SelectedCodeCountingMode", BindingMode.TwoWay));
			codeCountingPicker.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanChangeCodeCounting"));
			stack.Children.Add(codeCountingPicker);

			// Preparation screen
			stack.Children.Add(new Label
			{
				Text = Translate("Settings_AutoValidatePreparationScreen"),
				Style = FindStyle("SubTitleStyle"),
				Margin = new Thickness(0.0, 10.0, 0.0, 0.0)
			});

			var autoJumpLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center
			};
			var autoJumpCheckBox = new CheckBox();
			autoJumpCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("AutoJumpToNextScreenSetting", BindingMode.TwoWay));
			autoJumpCheckBox.VerticalOptions = LayoutOptions.Center;
			autoJumpLayout.Children.Add(autoJumpCheckBox);
			autoJumpLayout.Children.Add(new Label
			{
				Text = Translate("Settings_AutoJumpToNextScreen"),
				VerticalOptions = LayoutOptions.Center
			});
			stack.Children.Add(autoJumpLayout);

			// Cleanup
			stack.Children.Add(new Label
			{
				Text = Translate("Settings_Cleanup"),
				Style = FindStyle("SubTitleStyle"),
				Margin = new Thickness(0.0, 10.0, 0.0, 0.0)
			});

			var cleanupLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center
			};
			var cleanupCheckBox = new CheckBox();
			cleanupCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("DisableCleanupOnDockSetting", BindingMode.TwoWay));
			cleanupCheckBox.VerticalOptions = LayoutOptions.Center;
			cleanupLayout.Children.Add(cleanupCheckBox);
			cleanupLayout.Children.Add(new Label
			{
				Text = Translate("Settings_DisableCleanupOnDock"),
				VerticalOptions = LayoutOptions.Center
			});
			stack.Children.Add(cleanupLayout);

			var cleanupButton = new Button();
			cleanupButton.SetBinding(Button.CommandProperty, new Binding("CleanUpDatabaseCommand"));
			cleanupButton.Style = FindStyle("BottomPrimaryButton");
			cleanupButton.Text = Translate("Settings_CleanupButton");
			cleanupButton.VerticalOptions = LayoutOptions.End;
			stack.Children.Add(cleanupButton);

			// Printers
			stack.Children.Add(new Label
			{
				Text = Translate("Printer_Printers"),
				Style = FindStyle("SubTitleStyle"),
				Margin = new Thickness(0.0, 10.0, 0.0, 0.0)
			});
			stack.Children.Add(new Label { Text = Translate("Printer_PrintersInfo") });

			var printerSettings = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				IsVisible = true
			};
			stack.Children.Add(printerSettings);
			PrinterSettings = printerSettings;

			var addPrinterButton = new Button { Text = Translate("Printer_AddPrinter") };
			addPrinterButton.SetBinding(Button.CommandProperty, new Binding("AddPrinterCommand"));
			addPrinterButton.BackgroundColor = Color.DarkGreen;
			addPrinterButton.FontSize = 14.0;
			addPrinterButton.FontAttributes = FontAttributes.Bold;
			addPrinterButton.TextColor = Color.White;
			stack.Children.Add(addPrinterButton);

			// Maintenance
			var resetTransmissionButton = new Button();
			resetTransmissionButton.SetBinding(Button.CommandProperty, new Binding("ResetTransmissionDataCommand"));
			resetTransmissionButton.Style = FindStyle("BottomPrimaryButton");
			resetTransmissionButton.Text = Translate("Settings_ResetTransmissionData");
			resetTransmissionButton.VerticalOptions = LayoutOptions.EndAndExpand;
			stack.Children.Add(resetTransmissionButton);

			var backupButton = new Button();
			backupButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanProcessBackup"));
			backupButton.SetBinding(Button.CommandProperty, new Binding("ProcessDbBackupCommand"));
			backupButton.Style = FindStyle("BottomPrimaryButton");
			backupButton.Text = Translate("Settings_ProcessDbBackup");
			backupButton.VerticalOptions = LayoutOptions.End;
			stack.Children.Add(backupButton);

			var exportButton = new Button();
			exportButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("CanExportDatabase"));
			exportButton.SetBinding(Button.CommandProperty, new Binding("ExportDatabaseCommand"));
			exportButton.Style = FindStyle("BottomPrimaryButton");
			exportButton.Text = Translate("Settings_ExportButton");
			exportButton.VerticalOptions = LayoutOptions.End;
			stack.Children.Add(exportButton);

			var unregisterButton = new Button();
			unregisterButton.SetBinding(Button.CommandProperty, new Binding("UnregisterCommand"));
			unregisterButton.Style = FindStyle("BottomPrimaryButton");
			unregisterButton.TextColor = Color.Red;
			unregisterButton.Text = Translate("Settings_UnregisterDevice");
			unregisterButton.VerticalOptions = LayoutOptions.End;
			stack.Children.Add(unregisterButton);

			scroll.Content = stack;
			Content = scroll;
		}

		private static string Translate(string key)
		{
			// Passes a null service provider, so the translation extension must resolve the key
			// without any XAML context.
			return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
		}

		private Style FindStyle(string key)
		{
			// Page resources win over application resources; a key missing from both throws when
			// the application dictionary is indexed.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return (Style)value;
			return (Style)Xamarin.Forms.Application.Current.Resources[key];
		}
	}
}
