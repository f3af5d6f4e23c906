// Stand-in for the Android device: starts MainActivity as the system would, shows the screen as text and plays the
// user's touches, the keyboard, the scanner trigger and the answers to dialogs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Evribex.Tracking.Logistic.Mobile;
using Evribex.Tracking.Logistic.Mobile.Application;
using Evribex.Tracking.Logistic.Mobile.Droid;
using Evribex.Tracking.Logistic.Mobile.Enums;
using Evribex.Tracking.Logistic.Mobile.Storage;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Dispatcher = Xamarin.Forms.Dispatcher;

namespace Evribex.AndroidHost
{
    public sealed class DeviceHost : IDisposable, IUserDialogs
    {
        private readonly object sync = new object();
        private readonly List<Dialog> dialogs = new List<Dialog>();
        private Com.Zebra.Rfid.Api3.RFIDReader sled;

        private DeviceHost()
        {
        }

        public MainActivity Activity { get; private set; }

        public IServiceProvider Services => Activity.Services;

        /// <summary>
        /// Sets up the device (maker, model, app data folder, the app's settings) and starts the app's activity.
        /// </summary>
        public static DeviceHost Start(HostConfig config)
        {
            Environment.SetEnvironmentVariable("EVRIBEX_APP_DATA", Path.GetFullPath(config.AppData));
            if (!string.IsNullOrEmpty(config.Manufacturer)) Android.OS.Build.Manufacturer = config.Manufacturer;
            if (!string.IsNullOrEmpty(config.Model)) Android.OS.Build.Model = config.Model;
            Android.Provider.Settings.Secure.Values[Android.Provider.Settings.Secure.AndroidId] = config.AndroidId;
            var host = new DeviceHost();
            // A Zebra device has DataWedge, and an RFD2000 sled on it.
            if (Android.OS.Build.Manufacturer.Contains("Zebra", StringComparison.OrdinalIgnoreCase))
            {
                global::Zebra.DataWedge.DataWedgeService.Install();
                Com.Zebra.Rfid.Api3.Readers.Attached.Add(host.sled = new Com.Zebra.Rfid.Api3.RFIDReader());
            }
            var settings = new AppSettingsManager(new StorageService());
            foreach (var setting in config.Settings)
                settings.AddOrUpdateSetting(setting.Key, setting.Value);
            settings.SaveSettings();
            global::Zebra.Sdk.Printer.Discovery.BluetoothDiscoverer.HostPrinters.Clear();
            global::Zebra.Sdk.Printer.Discovery.BluetoothDiscoverer.HostPrinters.AddRange(config.BluetoothPrinters);

            UserDialogs.Instance = host;
            // Alerts, prompts and action sheets sent by Xamarin.Forms pages are held here as text
            // dialogs until an "answer" command arrives. On Android, the Xamarin.Forms platform
            // picks up these same messages and shows native dialogs instead.
            MessagingCenter.Subscribe<Page, AlertArguments>(host, Page.AlertSignalName, (page, args) =>
                host.Open(new Dialog(args.Title, args.Message, new[] { args.Accept, args.Cancel }.Where(b => b != null).ToArray(),
                    answer => args.SetResult(answer == args.Accept && args.Accept != null))));
            MessagingCenter.Subscribe<Page, PromptArguments>(host, Page.PromptSignalName, (page, args) =>
                host.Open(new Dialog(args.Title, args.Message, new[] { args.Accept, args.Cancel }, answer => args.SetResult(answer == args.Cancel ? null : answer)) { TakesText = true }));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(host, Page.ActionSheetSignalName, (page, args) =>
                host.Open(new Dialog(args.Title, null, args.Buttons.Append(args.Cancel).Where(b => b != null).ToArray(), args.SetResult)));
            Dispatcher.Main.Invoke(() =>
            {
                host.Activity = new MainActivity();
                host.Activity.PerformCreate(null);
            }).GetAwaiter().GetResult();
            host.Settle();
            return host;
        }

        /// <summary>
        /// Runs one typed command and answers with the screen that follows.
        /// </summary>
        public string Command(string line)
        {
            string[] parts = line.Trim().Split(' ', 2);
            string argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            try
            {
                switch (parts[0])
                {
                    case "tap": OnMain(() => Tap(argument)); break;
                    case "type": OnMain(() => Type(argument)); break;
                    case "answer": Answer(argument); break;
                    case "back": OnMain(() => CurrentPage().SendBackButtonPressed()); break;
                    case "scan": OnMain(() => Scan(argument)); break;
                    case "tag": Tag(argument); break;
                    case "power":
                        bool ac = argument.Equals("ac", StringComparison.OrdinalIgnoreCase);
                        OnMain(() => Xamarin.Essentials.Battery.SetBatteryInfo(Xamarin.Essentials.Battery.ChargeLevel,
                            ac ? Xamarin.Essentials.BatteryState.Charging : Xamarin.Essentials.BatteryState.Discharging,
                            ac ? Xamarin.Essentials.BatteryPowerSource.AC : Xamarin.Essentials.BatteryPowerSource.Battery));
                        break;
                    case "location":
                        var values = argument.Split(' ').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                        Xamarin.Essentials.Geolocation.SetLocation(new Xamarin.Essentials.Location(values[0], values[1], values.Length > 2 ? values[2] : null));
                        break;
                    case "link": OnMain(() => Xamarin.Forms.Application.Current.SendOnAppLinkRequestReceived(new Uri(argument))); break;
                    case "show": break;
                    default:
                        return "commands: tap <text>, type <label or placeholder> = <text>, answer <button or text>, back, scan <code> [symbology], tag <EPC hex>, power ac|battery, location <lat> <lon> [accuracy], link <uri>, show, quit";
                }
            }
            catch (Exception e)
            {
                return "! " + (e.InnerException ?? e).Message;
            }
            Settle();
            return Screen();
        }

        /// <summary>
        /// The page on top and the dialogs open over it, as text: labels as they read, [buttons], &lt;entries&gt;,
        /// (switches), {pickers}, and list rows with a dash.
        /// </summary>
        public string Screen()
        {
            return OnMain(() =>
            {
                var text = new StringBuilder();
                Page page = CurrentPage();
                text.AppendLine($"=== {page?.GetType().Name} {page?.Title}".TrimEnd());
                if (page != null)
                {
                    foreach (ToolbarItem item in page.ToolbarItems)
                        text.AppendLine($"[{item.Text}]");
                    if (NavigationPage.GetTitleView(page) is View titleView)
                        Describe(titleView, text, 0);
                    Describe(page, text, 0);
                }
                lock (sync)
                {
                    foreach (Dialog dialog in dialogs)
                        text.AppendLine($"*** {dialog.Title}: {dialog.Message} {string.Join(" ", dialog.Buttons.Select(b => $"[{b}]"))}");
                }
                return text.ToString().TrimEnd();
            });
        }

        /// <summary>
        /// Waits until the app is idle: its screen stays the same for a while (at most 20 s).
        /// </summary>
        public void Settle()
        {
            string last = null;
            int stable = 0;
            var until = DateTime.UtcNow.AddSeconds(20);
            while (stable < 4 && DateTime.UtcNow < until)
            {
                Thread.Sleep(150);
                string now = Screen();
                stable = now == last ? stable + 1 : 0;
                last = now;
            }
        }

        /// <summary>
        /// Closes the app as the system does when the device turns it off: its page goes away, its background
        /// services stop, Xamarin.Forms no longer resolves from its services, and they are disposed.
        /// </summary>
        public void Dispose()
        {
            OnMain(() => Xamarin.Forms.Application.Current?.MainPage?.SendDisappearing());
            OnMain(() =>
            {
                foreach (var hostedService in Services.GetServices<Microsoft.Extensions.Hosting.IHostedService>())
                    hostedService.StopAsync(CancellationToken.None).GetAwaiter().GetResult();
            });
            DependencyResolver.ResolveUsing((Func<Type, object[], object>)null);
            // The app's singletons (the menu with its message subscriptions, the gates) go with it.
            OnMain(() => Activity.Services.Dispose());
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            Com.Zebra.Rfid.Api3.Readers.Attached.Remove(sled);
        }

        /// <summary>
        /// "code [symbology]": the device behind the app's scanner reads the code, a Data Matrix unless the symbology
        /// (in the device's own spelling) is given; the simulator engine is handed the code.
        /// </summary>
        private void Scan(string argument)
        {
            string[] parts = argument.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string code = parts[0];
            string symbology = parts.Length > 1 ? parts[1] : null;
            IScanner scanner = Services.GetRequiredService<IScannerManager>().CurrentScanner;
            switch (scanner.GetScannerType())
            {
                case ScannerType.Honeywell2D or ScannerType.Honeywell1D:
                    Honeywell.AIDC.CrossPlatform.BarcodeReader.Simulate(Honeywell.AIDC.CrossPlatform.BarcodeReader.ConnectedReaders[0], code, symbology ?? "DataMatrix");
                    break;
                case ScannerType.INTERNAL_IMAGER or ScannerType.INTERNAL_CAMERA or ScannerType.Impl_ZebraDataWedge_RS5100:
                    global::Zebra.DataWedge.DataWedgeService.Scan(code, symbology ?? "DATAMATRIX");
                    break;
                case ScannerType.Datalogic:
                    Com.Datalogic.Decode.BarcodeManager.Simulate(code, (Com.Datalogic.Decode.Symbology)typeof(Com.Datalogic.Decode.Symbology)
                        .GetField(symbology ?? "Datamatrix", BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase).GetValue(null));
                    break;
                case ScannerType.Urovo:
                    Android.Device.ScanEngine.Read(code, Enum.Parse<Android.Device.Scanner.Configuration.Symbology>(symbology ?? "Datamatrix", true));
                    break;
                case ScannerType.COGNEX_MXDEVICE or ScannerType.COGNEX_DATAMANDEVICE:
                    Com.Cognex.Dataman.Sdk.DataManSystem.Attached?.Read(code, symbology ?? "DATAMATRIX");
                    break;
                case ScannerType.Camera:
                    Com.Cognex.Mobile.Barcode.Sdk.PhoneCamera.Opened?.Read(code, symbology ?? "DATAMATRIX");
                    break;
                case ScannerType.MockFile:
                    scanner.SendSimulatorCode(code);
                    break;
                default:
                    throw new InvalidOperationException($"the {scanner.GetScannerType()} scanner reads no barcode (an RFID sled reads tags: tag <EPC hex>)");
            }
        }

        /// <summary>
        /// The RFD2000 sled's field holds the tag (its EPC in hex) while the user pulls the trigger and lets it go.
        /// </summary>
        private void Tag(string epc)
        {
            if (sled == null)
                throw new InvalidOperationException("no RFID sled is attached");
            sled.TagsInField.Clear();
            sled.TagsInField.Add(epc);
            sled.PressTrigger(true);
            Thread.Sleep(300);
            sled.PressTrigger(false);
        }

        private static T OnMain<T>(Func<T> function) => Dispatcher.Main.Invoke(function).GetAwaiter().GetResult();

        private static void OnMain(Action action) => Dispatcher.Main.Invoke(action).GetAwaiter().GetResult();

        private static Page CurrentPage()
        {
            Page page = Xamarin.Forms.Application.Current?.MainPage;
            if (page?.Navigation.ModalStack.Count > 0)
                page = page.Navigation.ModalStack.Last();
            while (page is NavigationPage navigationPage)
                page = navigationPage.CurrentPage;
            return page;
        }

        private static void Describe(Element element, StringBuilder text, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            string line = element switch
            {
                Label label => label.FormattedText?.ToString() ?? label.Text,
                Button button => $"[{button.Text}]" + (button.IsEnabled ? "" : " (disabled)"),
                Entry entry => $"<{entry.Placeholder}: {entry.Text}>",
                Editor editor => $"<{editor.Placeholder}: {editor.Text}>",
                Xamarin.Forms.ImageButton imageButton => $"[{ImageName(imageButton.Source)}]",
                Switch toggle => $"({(toggle.IsToggled ? "on" : "off")})",
                CheckBox check => $"({(check.IsChecked ? "on" : "off")})",
                Picker picker => $"{{{picker.Title}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : picker.SelectedItem)}}}",
                DatePicker date => $"{{{date.Date:d}}}",
                TimePicker time => $"{{{time.Time}}}",
                _ => null,
            };
            if (!string.IsNullOrWhiteSpace(line))
                text.AppendLine(new string(' ', depth * 2) + line);
            if (element is ListView list)
            {
                // The platform creates cells only for rows on screen and reuses them. Here, Rows
                // builds a fresh cell for every item each time it is called, so the screen text
                // lists every item, including ones a real device would need to scroll to.
                foreach (var row in Rows(list))
                    text.AppendLine(new string(' ', depth * 2) + (row.Index < 0 ? "# " : "- ") + row.Text);
                return;
            }
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                Describe(child, text, depth + 1);
        }

        private static string ImageName(ImageSource source)
        {
            // An embedded image (ImageSource.FromResource) keeps its resource name in the stream's closures.
            string name = ClosureText((source as StreamImageSource)?.Stream, 3) ?? (source as FileImageSource)?.File ?? "image";
            string[] parts = name.Split('.');
            return parts.Length > 1 ? parts[^2] : name;
        }

        private static string ClosureText(Delegate function, int depth)
        {
            object target = function?.Target;
            if (target == null || depth == 0)
                return null;
            foreach (var value in target.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Select(f => f.GetValue(target)))
            {
                if (value is string text)
                    return text;
                if (value is Delegate inner && ClosureText(inner, depth - 1) is string found)
                    return found;
            }
            return null;
        }

        private sealed class Row
        {
            public int Group;
            public int Index;
            public object Item;
            public Cell Cell;
            public string Text;
        }

        /// <summary>
        /// The rows a list shows, each made from the list's template as the platform would, with its texts.
        /// </summary>
        private static List<Row> Rows(ListView list)
        {
            var rows = new List<Row>();
            if (list.ItemsSource == null)
                return rows;
            var groups = list.IsGroupingEnabled ? list.ItemsSource.Cast<object>().ToList() : new List<object> { list.ItemsSource };
            for (int g = 0; g < groups.Count; g++)
            {
                int index = 0;
                if (list.IsGroupingEnabled && list.GroupHeaderTemplate != null)
                    rows.Add(MakeRow(list, list.GroupHeaderTemplate, groups[g], g, -1));
                foreach (object item in (IEnumerable)groups[g])
                {
                    DataTemplate template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                    rows.Add(MakeRow(list, template, item, g, index++));
                }
            }
            return rows;
        }

        private static Row MakeRow(ListView list, DataTemplate template, object item, int group, int index)
        {
            Cell cell = template?.CreateContent() as Cell ?? new TextCell { Text = item?.ToString() };
            cell.BindingContext = item;
            cell.Parent = list;
            var text = new StringBuilder();
            if (cell is TextCell textCell)
                text.Append(textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " " + textCell.Detail));
            else if (cell is ViewCell viewCell)
                Describe(viewCell.View, text, 0);
            return new Row { Group = group, Index = index, Item = item, Cell = cell, Text = string.Join(" | ", text.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0)) };
        }

        private static IEnumerable<Element> Elements(Element root)
        {
            if (root is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return root;
            foreach (Element child in ((IElementController)root).LogicalChildren.ToList())
                foreach (Element element in Elements(child))
                    yield return element;
        }

        private static IEnumerable<Element> ScreenElements()
        {
            Page page = CurrentPage();
            var roots = new List<Element> { page };
            if (NavigationPage.GetTitleView(page) is View titleView)
                roots.Insert(0, titleView);
            return roots.SelectMany(Elements);
        }

        private static bool Matches(string text, string wanted) => text != null && text.Trim().Equals(wanted, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Touches what shows the text: a toolbar item, a button, a switch, a list row, or a view with a tap
        /// gesture (a label, an entry).
        /// </summary>
        private static void Tap(string wanted)
        {
            Page page = CurrentPage();
            var item = page.ToolbarItems.FirstOrDefault(t => Matches(t.Text, wanted));
            if (item != null)
            {
                ((IMenuItemController)item).Activate();
                return;
            }
            foreach (Element element in ScreenElements())
            {
                switch (element)
                {
                    case Button button when Matches(button.Text, wanted) && button.IsEnabled:
                        // Only Clicked is raised here; a real touch on an Android button also
                        // raises Pressed and Released around it.
                        button.SendClicked();
                        return;
                    case Xamarin.Forms.ImageButton imageButton when Matches(ImageName(imageButton.Source), wanted) && imageButton.IsEnabled:
                        imageButton.SendClicked();
                        return;
                    case ListView list:
                        var row = Rows(list).FirstOrDefault(r => r.Text.Split(" | ").Any(t => Matches(t, wanted)) || Matches(r.Text, wanted));
                        if (row != null)
                        {
                            if (list.IsGroupingEnabled)
                                list.NotifyRowTapped(row.Group, row.Index, row.Cell);
                            else
                                list.NotifyRowTapped(row.Index, row.Cell);
                            return;
                        }
                        break;
                    case View view when Label(view) is string label && Matches(label, wanted):
                        if (view is Switch toggle) { toggle.IsToggled = !toggle.IsToggled; return; }
                        if (view is CheckBox check) { check.IsChecked = !check.IsChecked; return; }
                        // The tap action is on the view or on one of the layouts around it.
                        View tapped = view;
                        while (tapped != null && !tapped.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                            tapped = tapped.Parent as View;
                        var gesture = tapped?.GestureRecognizers.OfType<TapGestureRecognizer>().First();
                        if (gesture != null)
                        {
                            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                .Invoke(gesture, new object[] { tapped });
                            return;
                        }
                        if (view is Entry || view is Editor || view is Picker)
                        {
                            Focus((VisualElement)view);
                            return;
                        }
                        break;
                }
            }
            throw new InvalidOperationException($"nothing to tap shows \"{wanted}\"");
        }

        /// <summary>
        /// What names a view on the screen: its text, its placeholder, or the label just before it (just after it
        /// for a check box or switch that has none before).
        /// </summary>
        private static string Label(View view)
        {
            switch (view)
            {
                case Label label: return label.Text;
                case Entry entry when !string.IsNullOrEmpty(entry.Placeholder): return entry.Placeholder;
                case Editor editor when !string.IsNullOrEmpty(editor.Placeholder): return editor.Placeholder;
                case Picker picker when !string.IsNullOrEmpty(picker.Title): return picker.Title;
            }
            if (view.Parent is Layout<View> layout)
            {
                int index = layout.Children.IndexOf(view);
                if (index > 0 && layout.Children[index - 1] is Label before)
                    return before.Text;
                if (index + 1 < layout.Children.Count && layout.Children[index + 1] is Label after)
                    return after.Text;
                // A field in a row of its own (with its buttons) is named by the label before the row.
                if (index == 0 && !(view is Label) && layout.Parent is Layout<View> outer && outer.Children.IndexOf(layout) is int row && row > 0
                    && outer.Children[row - 1] is Label rowLabel)
                    return rowLabel.Text;
            }
            return null;
        }

        private static void Focus(VisualElement element)
        {
            var key = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            foreach (VisualElement other in ScreenElements().OfType<VisualElement>().Where(e => e.IsFocused && e != element))
                other.SetValue(key, false);
            // Setting IsFocused through the read-only key raises the element's Focused and
            // Unfocused events. No soft keyboard or native focus change follows, as it would on a
            // device.
            element.SetValue(key, true);
        }

        /// <summary>
        /// "label = text": types the text into the entry (or picks the picker's item) that the label names.
        /// </summary>
        private static void Type(string argument)
        {
            int separator = argument.IndexOf('=');
            if (separator < 0)
                throw new InvalidOperationException("type <label or placeholder> = <text>");
            string wanted = argument.Substring(0, separator).Trim();
            string value = argument.Substring(separator + 1).Trim();
            foreach (View view in ScreenElements().OfType<View>().Where(v => Matches(Label(v), wanted)))
            {
                switch (view)
                {
                    case Entry entry:
                        Focus(entry);
                        // The whole text is set in one step, so TextChanged fires once. Completed
                        // is then sent straight away, whereas real typing changes the text key by
                        // key and raises Completed only when the user presses the return key.
                        entry.Text = value;
                        entry.SendCompleted();
                        return;
                    case Editor editor:
                        Focus(editor);
                        editor.Text = value;
                        return;
                    case Picker picker:
                        int index = picker.Items.ToList().FindIndex(i => Matches(i, value));
                        if (index < 0)
                            throw new InvalidOperationException($"\"{wanted}\" has no item \"{value}\"");
                        // The item is selected directly, without the picker dialog the platform
                        // would open first.
                        picker.SelectedIndex = index;
                        return;
                }
            }
            throw new InvalidOperationException($"no field is named \"{wanted}\"");
        }

        private sealed class Dialog : IDisposable
        {
            public Dialog(string title, string message, string[] buttons, Action<string> answered)
            {
                Title = title;
                Message = message;
                Buttons = buttons.Where(b => b != null).ToArray();
                Answered = answered;
            }

            public string Title { get; }

            public string Message { get; }

            public string[] Buttons { get; }

            public Action<string> Answered { get; }

            public bool TakesText { get; set; }

            public Action Closed { get; set; }

            public void Dispose() => Closed?.Invoke();
        }

        private void Open(Dialog dialog)
        {
            lock (sync)
                dialogs.Add(dialog);
            dialog.Closed = () => { lock (sync) dialogs.Remove(dialog); };
        }

        /// <summary>
        /// Answers the last dialog opened: with one of its buttons, or with a text when it asks for one.
        /// </summary>
        private void Answer(string answer)
        {
            Dialog dialog;
            lock (sync)
                dialog = dialogs.LastOrDefault() ?? throw new InvalidOperationException("no dialog is open");
            if (!dialog.TakesText && !dialog.Buttons.Any(b => Matches(b, answer)))
                throw new InvalidOperationException($"the dialog has no button \"{answer}\"");
            string button = dialog.Buttons.FirstOrDefault(b => Matches(b, answer)) ?? answer;
            dialog.Dispose();
            OnMain(() => dialog.Answered(button));
        }

        IDisposable IUserDialogs.Alert(AlertConfig config)
        {
            var dialog = new Dialog(config.Title, config.Message, new[] { config.OkText }, _ => config.OnAction?.Invoke());
            Open(dialog);
            return dialog;
        }

        Task<DatePromptResult> IUserDialogs.DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken)
        {
            var done = new TaskCompletionSource<DatePromptResult>();
            // The answer is taken as text: a parsable date gives Ok true, and anything else,
            // Cancel included, gives Ok false with the preset date or today. The cancel token and
            // IsCancellable are ignored here, while the library's prompt closes when the token is
            // cancelled.
            Open(new Dialog(config.Title, "date (yyyy-MM-dd)", new[] { "Cancel" }, answer =>
                done.SetResult(DateTime.TryParse(answer, out DateTime date) ? new DatePromptResult(true, date) : new DatePromptResult(false, config.SelectedDate ?? DateTime.Today))) { TakesText = true });
            return done.Task;
        }

        Task<TimePromptResult> IUserDialogs.TimePromptAsync(TimePromptConfig config, CancellationToken? cancelToken)
        {
            var done = new TaskCompletionSource<TimePromptResult>();
            // A parsable time gives Ok true, and anything else gives Ok false with the preset time
            // or zero, unlike the console answer that falls back to the time of day. The cancel
            // token is ignored here too.
            Open(new Dialog(config.Title, "time (HH:mm)", new[] { "Cancel" }, answer =>
                done.SetResult(TimeSpan.TryParse(answer, out TimeSpan time) ? new TimePromptResult(true, time) : new TimePromptResult(false, config.SelectedTime ?? TimeSpan.Zero))) { TakesText = true });
            return done.Task;
        }

        IProgressDialog IUserDialogs.Progress(ProgressDialogConfig config) => new ProgressShown(this, config);

        /// <summary>
        /// A progress dialog is shown as an open dialog without buttons until it is hidden.
        /// </summary>
        private sealed class ProgressShown : IProgressDialog
        {
            private readonly DeviceHost host;
            private Dialog dialog;

            public ProgressShown(DeviceHost host, ProgressDialogConfig config)
            {
                this.host = host;
                Title = config.Title;
                if (config.AutoShow)
                    Show();
            }

            public string Title { get; set; }

            public int PercentComplete { get; set; }

            public bool IsShowing => dialog != null;

            public void Show()
            {
                if (dialog != null)
                    return;
                // The dialog shows "…" and takes its title at Show time. PercentComplete and later
                // Title changes never reach the screen, whereas the library's progress dialog
                // updates both while it is open.
                dialog = new Dialog(Title, "…", Array.Empty<string>(), _ => { });
                host.Open(dialog);
            }

            public void Hide()
            {
                dialog?.Dispose();
                dialog = null;
            }

            public void Dispose() => Hide();
        }
    }
}
