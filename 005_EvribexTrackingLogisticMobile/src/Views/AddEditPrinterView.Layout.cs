/*
 * Builds the add/edit printer page entirely in code and binds every control by path to the page's
 * binding context, which supplies the commands, lists and flags. The page has a title bar with
 * cancel and save, a two-option printer-type selector, and a network section and a Bluetooth
 * section. Data triggers on PrinterType show one section at a time. OperationMode "Edit" hides
 * type selection, discovery and the live address, while "Add" hides the stored address. The
 * helpers below create the repeated pieces: type-option content, delete buttons, bold translated
 * labels, single-setter triggers, translations and style lookups.
 */
#nullable enable
using Button = Xamarin.Forms.Button;
using System;
using Evribex.Tracking.Logistic.Mobile.UI;
using Evribex.Tracking.Logistic.Mobile.ViewModels;
using Plugin.Iconize;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evribex.Tracking.Logistic.Mobile.Views
{
    public partial class AddEditPrinterView : BaseContentPage
    {
        /// <summary>
        /// Builds the page in code. The network and Bluetooth sections both bind Name,
        /// IsZebraPrinter and IsDefault to the same properties.
        /// </summary>
        private void InitializeComponent()
        {
            Style = FindStyle("StandardPage");

            // Navigation bar: title, cancel and save
            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            titleLabel.Style = FindStyle("PageTitleStyle");

            var cancelButton = new ImageButton
            {
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            };
            cancelButton.SetBinding(ImageButton.CommandProperty, "CancelCommand");
            cancelButton.SetBinding(ImageButton.SourceProperty, "CloseImage");

            var saveButton = new ImageButton
            {
                HorizontalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            };
            saveButton.SetBinding(ImageButton.CommandProperty, "SaveCommand");
            saveButton.SetBinding(ImageButton.SourceProperty, "CheckImage");

            var titleView = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 48d,
                WidthRequest = 350d,
                Spacing = 0d
            };
            titleView.Children.Add(titleLabel);
            titleView.Children.Add(cancelButton);
            titleView.Children.Add(saveButton);
            NavigationPage.SetTitleView(this, titleView);

            var mainLayout = new StackLayout
            {
                Spacing = 0d,
                Padding = new Thickness(10d)
            };

            // Printer type selection
            var selectTypeLabel = CreateBoldLabel("Printer_SelectType", new Thickness(0d, 10d, 0d, 0d));
            selectTypeLabel.Triggers.Add(CreateTrigger(typeof(Label), "OperationMode", "Edit", VisualElement.IsVisibleProperty, false));
            mainLayout.Children.Add(selectTypeLabel);

            var typeFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                CornerRadius = 10f,
                HasShadow = false,
                IsClippedToBounds = true,
                BorderColor = Color.LightSlateGray,
                BackgroundColor = Color.White,
                Padding = new Thickness(0d),
                Margin = new Thickness(0d, 5d, 0d, 0d)
            };
            typeFrame.Triggers.Add(CreateTrigger(typeof(Frame), "OperationMode", "Edit", VisualElement.IsVisibleProperty, false));

            var typeGrid = new Grid
            {
                ColumnSpacing = 0d,
                RowSpacing = 0d,
                IsClippedToBounds = true,
                BackgroundColor = Device.RuntimePlatform == Device.Android ? Color.White : default(Color)
            };
            typeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2d, GridUnitType.Star) });
            typeGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2d, GridUnitType.Star) });
            typeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var bluetoothOption = new StackLayout
            {
                Spacing = 0d,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsClippedToBounds = true,
                Padding = new Thickness(15d)
            };
            Grid.SetRow(bluetoothOption, 0);
            Grid.SetColumn(bluetoothOption, 0);
            var bluetoothTap = new TapGestureRecognizer();
            bluetoothTap.SetBinding(TapGestureRecognizer.CommandProperty, "BluetoothSelectedCommand");
            bluetoothOption.GestureRecognizers.Add(bluetoothTap);
            bluetoothOption.Triggers.Add(CreateTrigger(typeof(StackLayout), "PrinterType", "Bluetooth", VisualElement.BackgroundColorProperty, Color.LightGray));
            bluetoothOption.Children.Add(CreateTypeContent("fab-bluetooth", Color.FromRgb(69, 130, 239), "Printer_Bluetooth"));
            typeGrid.Children.Add(bluetoothOption);

            var tcpOption = new StackLayout
            {
                Spacing = 0d,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15d)
            };
            Grid.SetRow(tcpOption, 0);
            Grid.SetColumn(tcpOption, 1);
            var tcpTap = new TapGestureRecognizer();
            tcpTap.SetBinding(TapGestureRecognizer.CommandProperty, "TcpSelectedCommand");
            tcpOption.GestureRecognizers.Add(tcpTap);
            tcpOption.Triggers.Add(CreateTrigger(typeof(StackLayout), "PrinterType", "Tcp", VisualElement.BackgroundColorProperty, Color.LightGray));
            tcpOption.Children.Add(CreateTypeContent("fas-wifi", Color.Gray, "Printer_TCP"));
            typeGrid.Children.Add(tcpOption);

            typeFrame.Content = typeGrid;
            mainLayout.Children.Add(typeFrame);

            // Network printer
            var tcpLayout = new StackLayout { Spacing = 0d };
            tcpLayout.Triggers.Add(CreateTrigger(typeof(StackLayout), "PrinterType", "Tcp", VisualElement.IsVisibleProperty, true));
            tcpLayout.Triggers.Add(CreateTrigger(typeof(StackLayout), "PrinterType", "Bluetooth", VisualElement.IsVisibleProperty, false));

            tcpLayout.Children.Add(CreateBoldLabel("Printer_Name", new Thickness(0d, 10d, 0d, 0d)));
            var tcpNameEntry = new Entry { VerticalOptions = LayoutOptions.Start };
            tcpNameEntry.SetBinding(Entry.TextProperty, "Name");
            tcpNameEntry.Style = FindStyle("TextBoxStyle");
            tcpLayout.Children.Add(tcpNameEntry);

            tcpLayout.Children.Add(CreateBoldLabel("Printer_IpAddress", new Thickness(0d, 10d, 0d, 0d)));
            var ipAddressEntry = new Entry { VerticalOptions = LayoutOptions.Start };
            ipAddressEntry.SetBinding(Entry.TextProperty, "Address");
            ipAddressEntry.Style = FindStyle("TextBoxStyle");
            tcpLayout.Children.Add(ipAddressEntry);

            tcpLayout.Children.Add(CreateBoldLabel("Printer_PortAddress", new Thickness(0d, 10d, 0d, 0d)));
            var portEntry = new Entry
            {
                Keyboard = Keyboard.Numeric,
                VerticalOptions = LayoutOptions.Start
            };
            portEntry.SetBinding(Entry.TextProperty, "Port");
            portEntry.Style = FindStyle("TextBoxStyle");
            tcpLayout.Children.Add(portEntry);

            tcpLayout.Children.Add(CreateBoldLabel("Printer_ZebraPrinter", new Thickness(0d, 10d, 0d, 0d)));
            var tcpZebraSwitch = new Switch { VerticalOptions = LayoutOptions.Start };
            tcpZebraSwitch.SetBinding(Switch.IsToggledProperty, "IsZebraPrinter");
            tcpLayout.Children.Add(tcpZebraSwitch);

            tcpLayout.Children.Add(CreateBoldLabel("Printer_Default", new Thickness(0d, 10d, 0d, 0d)));
            tcpLayout.Children.Add(new Label { Text = Translate("Printer_DefaultInfo") });
            var tcpDefaultSwitch = new Switch { VerticalOptions = LayoutOptions.Start };
            tcpDefaultSwitch.SetBinding(Switch.IsToggledProperty, "IsDefault");
            tcpLayout.Children.Add(tcpDefaultSwitch);

            tcpLayout.Children.Add(CreateDeleteButton());
            mainLayout.Children.Add(tcpLayout);

            // Bluetooth printer
            var bluetoothLayout = new StackLayout { Spacing = 0d };
            bluetoothLayout.Triggers.Add(CreateTrigger(typeof(StackLayout), "PrinterType", "Bluetooth", VisualElement.IsVisibleProperty, true));
            bluetoothLayout.Triggers.Add(CreateTrigger(typeof(StackLayout), "PrinterType", "Tcp", VisualElement.IsVisibleProperty, false));

            var selectPrinterLabel = CreateBoldLabel("Printer_SelectPrinter", new Thickness(0d, 10d, 0d, 0d));
            selectPrinterLabel.Triggers.Add(CreateTrigger(typeof(Label), "OperationMode", "Edit", VisualElement.IsVisibleProperty, false));
            bluetoothLayout.Children.Add(selectPrinterLabel);

            var discoveryLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HeightRequest = Device.RuntimePlatform == Device.iOS ? 35d : Device.RuntimePlatform == Device.Android ? 60d : 0d
            };
            discoveryLayout.Triggers.Add(CreateTrigger(typeof(StackLayout), "OperationMode", "Edit", VisualElement.IsVisibleProperty, false));

            var printerPicker = new Picker
            {
                ItemDisplayBinding = new Binding("Name", BindingMode.TwoWay),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            printerPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("AvailableBluetoothPrinters", BindingMode.TwoWay));
            printerPicker.SetBinding(Picker.SelectedItemProperty, "SelectedBluetoothPrinter");
            printerPicker.Focused += Picker_Focused;
            discoveryLayout.Children.Add(printerPicker);

            var discoveryButton = new IconButton
            {
                Text = "fas-redo-alt",
                HorizontalOptions = LayoutOptions.End,
                Padding = new Thickness(0d),
                Margin = new Thickness(5d)
            };
            discoveryButton.SetBinding(Button.CommandProperty, "BluetoothPrinterDiscoveryCommand");
            discoveryLayout.Children.Add(discoveryButton);
            bluetoothLayout.Children.Add(discoveryLayout);

            bluetoothLayout.Children.Add(CreateBoldLabel("Printer_Name", new Thickness(0d, 10d, 0d, 0d)));
            var bluetoothNameEntry = new Entry { VerticalOptions = LayoutOptions.Start };
            bluetoothNameEntry.SetBinding(Entry.TextProperty, "Name");
            bluetoothLayout.Children.Add(bluetoothNameEntry);

            bluetoothLayout.Children.Add(CreateBoldLabel("Printer_Address", new Thickness(0d, 10d, 0d, 0d)));
            var selectedAddressEntry = new Entry
            {
                IsEnabled = false,
                VerticalOptions = LayoutOptions.Start
            };
            selectedAddressEntry.SetBinding(Entry.TextProperty, "SelectedBluetoothPrinter.Address");
            selectedAddressEntry.Triggers.Add(CreateTrigger(typeof(Entry), "OperationMode", "Edit", VisualElement.IsVisibleProperty, false));
            bluetoothLayout.Children.Add(selectedAddressEntry);

            var storedAddressEntry = new Entry
            {
                IsEnabled = false,
                VerticalOptions = LayoutOptions.Start
            };
            storedAddressEntry.SetBinding(Entry.TextProperty, "Address");
            storedAddressEntry.Triggers.Add(CreateTrigger(typeof(Entry), "OperationMode", "Add", VisualElement.IsVisibleProperty, false));
            bluetoothLayout.Children.Add(storedAddressEntry);

            var zebraLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var zebraLabel = new Label
            {
                Text = Translate("Printer_ZebraPrinter"),
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            zebraLayout.Children.Add(zebraLabel);
            var bluetoothZebraSwitch = new Switch { VerticalOptions = LayoutOptions.Start };
            bluetoothZebraSwitch.SetBinding(Switch.IsToggledProperty, "IsZebraPrinter");
            zebraLayout.Children.Add(bluetoothZebraSwitch);
            bluetoothLayout.Children.Add(zebraLayout);

            var lowEnergyLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var lowEnergyLabel = CreateBoldLabel("Printer_BuetoothLowEnery", new Thickness(0d, 10d, 0d, 0d));
            lowEnergyLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            lowEnergyLabel.SetBinding(VisualElement.IsVisibleProperty, "IsBluetoothLowEnergySupported");
            lowEnergyLayout.Children.Add(lowEnergyLabel);
            var lowEnergySwitch = new Switch { Margin = new Thickness(0d, 10d, 0d, 0d) };
            lowEnergySwitch.SetBinding(Switch.IsToggledProperty, "UseBluetoothLowEnergy");
            lowEnergySwitch.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsZebraPrinter", converter: new InverseBooleanConverter()));
            lowEnergySwitch.SetBinding(VisualElement.IsVisibleProperty, "IsBluetoothLowEnergySupported");
            lowEnergyLayout.Children.Add(lowEnergySwitch);
            bluetoothLayout.Children.Add(lowEnergyLayout);

            bluetoothLayout.Children.Add(CreateBoldLabel("Printer_Default", new Thickness(0d, 10d, 0d, 0d)));
            var defaultLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            defaultLayout.Children.Add(new Label { Text = Translate("Printer_DefaultInfo") });
            var bluetoothDefaultSwitch = new Switch { VerticalOptions = LayoutOptions.Start };
            bluetoothDefaultSwitch.SetBinding(Switch.IsToggledProperty, "IsDefault");
            defaultLayout.Children.Add(bluetoothDefaultSwitch);
            bluetoothLayout.Children.Add(defaultLayout);

            bluetoothLayout.Children.Add(CreateDeleteButton());
            mainLayout.Children.Add(bluetoothLayout);

            Content = new ScrollView { Content = mainLayout };
        }

        /// <summary>
        /// Lays out one printer-type option as a fixed 20-wide icon followed by its bold caption,
        /// centred inside the tappable option that owns the tap command and the highlight trigger.
        /// </summary>
        private StackLayout CreateTypeContent(string icon, Color iconColor, string textKey)
        {
            var content = new StackLayout
            {
                Spacing = 0d,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            var image = new IconImage { WidthRequest = 20d };
            // The icon is given as a key string such as "fab-bluetooth" and set through
            // IconImage's bindable properties rather than bound, so it never changes after
            // creation.
            image.SetValue(IconImage.IconProperty, icon);
            image.SetValue(IconImage.IconColorProperty, iconColor);
            content.Children.Add(image);
            // The 5-unit left margin keeps the caption clear of the icon.
            content.Children.Add(CreateBoldLabel(textKey, new Thickness(5d, 0d, 0d, 0d)));
            return content;
        }

        /// <summary>
        /// Each call returns a new button, because one view cannot sit in both sections. Its
        /// visibility follows ShowDeleteButton, so it stays hidden even inside the visible section
        /// when that flag is false.
        /// </summary>
        private Xamarin.Forms.Button CreateDeleteButton()
        {
            var deleteButton = new Xamarin.Forms.Button
            {
                Text = Translate("Button_Delete"),
                BackgroundColor = Color.Red,
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0d, 10d, 0d, 0d),
                VerticalOptions = LayoutOptions.End
            };
            // Both layouts create their own delete button bound to the same command, so only the
            // visible layout's button is reachable.
            deleteButton.SetBinding(VisualElement.IsVisibleProperty, "ShowDeleteButton");
            deleteButton.SetBinding(Button.CommandProperty, "DeleteCommand");
            return deleteButton;
        }

        /// <summary>
        /// Used for every section heading. Callers pass a margin, usually 10 on top, to space
        /// headings from the control above.
        /// </summary>
        private static Label CreateBoldLabel(string textKey, Thickness margin)
        {
            return new Label
            {
                Text = Translate(textKey),
                FontAttributes = FontAttributes.Bold,
                Margin = margin
            };
        }

        /// <summary>
        /// Each trigger sets one property while the bound path equals the value. Once the value no
        /// longer matches, the property falls back to its normal value, which is why the
        /// printer-type layouts add a separate trigger for each type.
        /// </summary>
        private static DataTrigger CreateTrigger(Type targetType, string path, object value, BindableProperty property, object setterValue)
        {
            // Callers pass the type of the element the trigger is added to, since a DataTrigger
            // targets one element type.
            var trigger = new DataTrigger(targetType)
            {
                Binding = new Binding(path),
                Value = value
            };
            trigger.Setters.Add(new Setter { Property = property, Value = setterValue });
            return trigger;
        }

        /// <summary>
        /// Every visible text on the page goes through this, including labels built outside
        /// CreateBoldLabel.
        /// </summary>
        private static string Translate(string key)
        {
            // ProvideValue gets a null service provider, so the translation depends only on the
            // key.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        /// <summary>
        /// Page resources take precedence over application resources. The indexer throws if the key
        /// is in neither, and the casts throw if the resource is not a Style.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var resource))
                return (Style)resource;
            // Application.Current must exist here, so the page can only be built inside a running
            // app.
            return (Style)Xamarin.Forms.Application.Current.Resources[key];
        }
    }
}
