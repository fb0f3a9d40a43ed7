// Stand-in for the Android device's display and touch screen: a plain-text screen. It prints the
// shown page whenever what it shows changes (it looks every 100 ms), and takes one typed command
// per line, run on the UI thread; it also plays the device's camera, network switch and file chooser.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using Plugin.Connectivity;
using Plugin.FilePicker;
using Xamarin.Forms.Internals;
using ZXing;
using ZXing.Net.Mobile.Forms;
using AViewGroup = Android.Views.ViewGroup;
using AWebView = Android.Webkit.WebView;

namespace Xamarin.Forms.Platform.Android
{
    public static class TextScreen
    {
        private const string Help = "commands: tap TEXT | type [FIELD:] TEXT | submit [FIELD] | pick ITEM | date [FIELD:] YYYY-MM-DD | " +
            "refresh | back | answer BUTTON | scan TEXT | network on|off | quit; when asked for a file: its path, or an empty line";

        private static TextWriter _output;
        private static string _printed;
        private static TaskCompletionSource<string> _fileAsked;

        /// <summary>Shows the app on the output and runs the input's commands until quit or its end; call on the UI thread.</summary>
        public static void Start(TextReader input, TextWriter output)
        {
            _output = output;
            output.WriteLine(Help);
            CrossFilePicker.Current.AskForPath = () =>
            {
                _fileAsked = new TaskCompletionSource<string>();
                return _fileAsked.Task;
            };
            Xamarin.Essentials.Share.Sheet = path => Print($"share sheet: {path}");
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
            {
                Draw();
                return true;
            });
            var handler = new Handler(Looper.MainLooper);
            new Thread(() =>
            {
                for (var line = input.ReadLine(); line != null; line = input.ReadLine())
                {
                    var command = line;
                    handler.Post(() => Run(command));
                }
                // When the input runs out, the main looper is quit so that the app ends. On
                // Android the main looper refuses to quit and throws, so only this stub ends that
                // way.
                handler.Post(Looper.MainLooper.Quit);
            }) { IsBackground = true }.Start();
        }

        /// <summary>Prints what the device shows outside the app's pages.</summary>
        internal static void Print(string line)
        {
            var output = _output ?? Console.Out;
            output.WriteLine(line);
            output.Flush();
        }

        private static void Draw()
        {
            if (Platform.Current == null)
                return;
            Platform.Current.Refresh();
            var text = string.Join(Environment.NewLine, Look().Lines);
            if (text == _printed)
                return;
            _printed = text;
            _output.WriteLine();
            _output.WriteLine(text);
            _output.Flush();
        }

        private static void Run(string line)
        {
            if (_fileAsked != null)
            {
                var asked = _fileAsked;
                _fileAsked = null;
                asked.SetResult(line.Trim());
                Draw();
                return;
            }
            line = line.Trim();
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var argument = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
            var screen = Look();
            bool done;
            switch (verb)
            {
                case "": done = true; break;
                case "tap": done = Find(screen.Taps, argument)?.Also(touch => touch()) != null; break;
                case "type": done = Type(screen, argument); break;
                case "submit": done = Submit(screen, argument); break;
                case "pick": done = Pick(screen, argument); break;
                case "date": done = SetDate(screen, argument); break;
                case "refresh": done = screen.Lists.FirstOrDefault()?.Also(l => l.BeginRefresh()) != null; break;
                case "back": done = Back(); break;
                case "answer": done = Answer(argument); break;
                case "scan": done = Scan(screen, argument); break;
                case "network": done = (argument == "on" || argument == "off") && CrossConnectivity.Current.Also(c => c.SetNetworkSwitch(argument == "on")) != null; break;
                // Quitting the main looper ends the run, as quit does here. Android does not allow
                // the main thread's looper to quit: it throws instead.
                case "quit": Looper.MainLooper.Quit(); return;
                default: _output.WriteLine(Help); return;
            }
            if (!done)
                _output.WriteLine($"cannot {verb} \"{argument}\" on this screen");
            Draw();
        }

        private static bool Type(Screen screen, string argument)
        {
            var (field, text) = Field(screen, argument);
            if (!(field is InputView input))
                return false;
            input.Focus();
            input.Text = text;
            return true;
        }

        private static bool Submit(Screen screen, string argument)
        {
            var field = argument.Length == 0 ? Field(screen, argument).View : Find(screen.Fields, argument);
            switch (field)
            {
                case SearchBar searchBar:
                    ((ISearchBarController)searchBar).OnSearchButtonPressed();
                    searchBar.Unfocus();
                    return true;
                case Entry entry: ((IEntryController)entry).SendCompleted(); return true;
                case Editor editor: editor.SendCompleted(); return true;
                default: return false;
            }
        }

        private static bool Pick(Screen screen, string item)
        {
            var picker = screen.Fields.Select(f => f.Item).OfType<Picker>().FirstOrDefault(p => Find(p.Items.Select(i => (i, i)), item) != null);
            if (picker == null)
                return false;
            picker.SelectedIndex = picker.Items.IndexOf(Find(picker.Items.Select(i => (i, i)), item));
            return true;
        }

        private static bool SetDate(Screen screen, string argument)
        {
            var (field, text) = Field(screen, argument, f => f is DatePicker);
            if (!(field is DatePicker picker) || !DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return false;
            picker.Date = date;
            return true;
        }

        /// <summary>"FIELD: TEXT" names a field by its placeholder, title or label; plain text goes to the only field.</summary>
        private static (VisualElement View, string Text) Field(Screen screen, string argument, Func<VisualElement, bool> kind = null)
        {
            var fields = screen.Fields.Where(f => kind?.Invoke(f.Item) ?? !(f.Item is Picker || f.Item is DatePicker)).ToList();
            var colon = argument.IndexOf(": ", StringComparison.Ordinal);
            var named = colon < 0 ? null : Find(fields, argument.Substring(0, colon));
            if (named != null)
                return (named, argument.Substring(colon + 2));
            return (fields.Count == 1 ? fields[0].Item : null, argument);
        }

        /// <summary>Back closes the newest alert (as its cancel button) before it reaches the app.</summary>
        private static bool Back()
        {
            var dialogs = Platform.Current.Dialogs;
            if (dialogs.Count > 0)
            {
                switch (dialogs.Last())
                {
                    case AlertArguments alert: alert.SetResult(false); break;
                    case ActionSheetArguments sheet: sheet.SetResult(sheet.Cancel); break;
                }
                dialogs.RemoveAt(dialogs.Count - 1);
                return true;
            }
            Platform.Current.BackPressed();
            return true;
        }

        private static bool Answer(string button)
        {
            var dialogs = Platform.Current.Dialogs;
            foreach (var dialog in dialogs.AsEnumerable().Reverse())
            {
                if (dialog is AlertArguments alert && (Same(alert.Accept, button) || Same(alert.Cancel, button)))
                    alert.SetResult(Same(alert.Accept, button));
                else if (dialog is ActionSheetArguments sheet && Buttons(sheet).FirstOrDefault(b => Same(b, button)) is string chosen)
                    sheet.SetResult(chosen);
                else
                    continue;
                dialogs.Remove(dialog);
                return true;
            }
            return false;
        }

        /// <summary>The camera reads a QR code: the scanner hears of it on the camera's thread.</summary>
        private static bool Scan(Screen screen, string text)
        {
            var scanner = screen.Scanners.FirstOrDefault();
            if (scanner == null || text.Length == 0)
                return false;
            Task.Run(() => scanner.RaiseScanResult(new Result(text, null, null, BarcodeFormat.QR_CODE)));
            return true;
        }

        private static IEnumerable<string> Buttons(ActionSheetArguments sheet) =>
            new[] { sheet.Destruction }.Concat(sheet.Buttons ?? Enumerable.Empty<string>()).Append(sheet.Cancel).Where(b => b != null);

        private static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>The item whose name is the text, else the first whose name contains it.</summary>
        private static T Find<T>(IEnumerable<(string Name, T Item)> items, string text) where T : class =>
            text.Length == 0 ? null :
            items.FirstOrDefault(i => Same(i.Name, text)).Item ??
            items.FirstOrDefault(i => i.Name?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0).Item;

        private static T Also<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }

        /// <summary>What the screen shows now, and what can be touched on it.</summary>
        private static Screen Look()
        {
            var platform = Platform.Current;
            var screen = new Screen();
            var nav = platform.Shown.OfType<NavigationPage>().LastOrDefault();
            if (nav?.CurrentPage is Page titled && NavigationPage.GetHasNavigationBar(titled))
            {
                screen.Add($"== {titled.Title} ==");
                var items = platform.Shown.Skip(platform.Shown.IndexOf(nav) + 1).SelectMany(p => p.ToolbarItems).ToList();
                if (items.Count > 0)
                    screen.Add("toolbar: " + string.Join(" ", items.Select(i => $"[{i.Text}]")));
                foreach (var item in items)
                    screen.Taps.Add((item.Text, ((IMenuItemController)item).Activate));
            }
            if (platform.Shown.LastOrDefault() is Page leaf)
                Walk(leaf, screen, null, null);
            if (platform.Shown.OfType<TabbedPage>().LastOrDefault() is TabbedPage tabs)
            {
                var mode = (platform.NativeView(tabs) as ElementContainer)?.Bar.LabelVisibilityMode ?? -1;
                var pages = tabs.Children.ToList();
                screen.Add("tabs: " + string.Join(" ", pages.Select(p =>
                    p == tabs.CurrentPage ? $"[*{p.Title}*]" :
                    mode == 1 || (mode == -1 && pages.Count <= 3) ? $"[{p.Title}]" : "[-]")));
                foreach (var page in pages)
                    screen.Taps.Add((page.Title, () => tabs.CurrentPage = page));
            }
            foreach (var dialog in platform.Dialogs)
            {
                if (dialog is AlertArguments alert)
                    screen.Add($"! {alert.Title}: {alert.Message} " + string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"[{b}]")));
                else if (dialog is ActionSheetArguments sheet)
                    screen.Add($"! {sheet.Title}: " + string.Join(" ", Buttons(sheet).Select(b => $"[{b}]")));
            }
            if (_fileAsked != null)
                screen.Add("? choose a file: type its path, or an empty line to cancel");
            return screen;
        }

        /// <summary>
        /// Prints a visible element and its children; tap is the innermost tap gesture above it (or
        /// the list row's tap), row collects the texts of a list row into one line.
        /// </summary>
        private static void Walk(Element element, Screen screen, Action tap, List<string> row)
        {
            if (element is VisualElement visual)
            {
                if (!visual.IsVisible)
                    return;
                visual.IsPlatformEnabled = true;
            }
            var native = Platform.Current.NativeView(element);
            if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() is var gestures && gestures.Count > 0)
                tap = () => gestures.ForEach(r => r.SendTapped(view));
            void Show(string text, string name = null, Action touch = null)
            {
                if (row != null)
                    row.Add(text);
                else
                    screen.Add(text);
                if (touch != null)
                    screen.Taps.Add((name ?? text, touch));
            }
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        Show(text, touch: tap);
                        screen.Label = text;
                    }
                    break;
                case Button button:
                    Show($"[{button.Text}]" + (button.IsEnabled ? "" : " (disabled)"), button.Text,
                        button.IsEnabled ? ((IButtonController)button).SendClicked : (Action)null);
                    break;
                case SearchBar searchBar:
                    var close = ((native as AViewGroup)?.GetChildAt(0) as AViewGroup)?.GetChildAt(0) as global::Android.Widget.ImageView;
                    Show($"<search {searchBar.Placeholder}: {searchBar.Text}>" +
                        (close?.ImageResource > 0 ? $" (close button: {close.Resources.GetResourceEntryName(close.ImageResource)})" : ""));
                    screen.Fields.Add((searchBar.Placeholder ?? screen.Label ?? "search", searchBar));
                    break;
                case InputView input:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder;
                    Show($"<{placeholder}: {((input as Entry)?.IsPassword == true ? new string('*', input.Text?.Length ?? 0) : input.Text)}>");
                    screen.Fields.Add((string.IsNullOrEmpty(placeholder) ? screen.Label : placeholder, input));
                    break;
                case Picker picker:
                    Show($"{{{picker.Title}: {(picker.SelectedIndex < 0 ? "" : picker.Items[picker.SelectedIndex])} | {string.Join(", ", picker.Items)}}}");
                    screen.Fields.Add((string.IsNullOrEmpty(picker.Title) ? screen.Label : picker.Title, picker));
                    break;
                case DatePicker datePicker:
                    Show($"{{date: {datePicker.Date:yyyy-MM-dd}}}");
                    screen.Fields.Add((screen.Label, datePicker));
                    break;
                case Switch toggle:
                    Show(toggle.IsToggled ? "[on]" : "[off]", screen.Label, () => toggle.IsToggled = !toggle.IsToggled);
                    break;
                case Image image when image.Source is FileImageSource file && image.IsSet(VisualElement.IsVisibleProperty):
                    // Images are decoration, except those the page shows and hides, such as a check mark.
                    Show($"({Path.GetFileNameWithoutExtension(file.File)})");
                    break;
                case ProgressBar bar:
                    Show($"(progress {bar.Progress:0%})");
                    break;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        Show("(working)");
                    break;
                case ZXingScannerView scanner:
                    Show("[camera]");
                    screen.Scanners.Add(scanner);
                    break;
                case WebView _:
                    var web = (native as AViewGroup)?.GetChildAt(0) as AWebView;
                    Show("[web: " + (web?.Data != null ? Short(web.Data) : web?.Url != null ? web.Url + (web.Url.StartsWith("file://") && !File.Exists("/" + web.Url.Substring(7).TrimStart('/')) ? " (not found)" : "") : "blank") + "]");
                    break;
                case ListView list:
                    WalkList(list, screen);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, screen, tap, row);
        }

        /// <summary>
        /// A list's header, rows built from its item template (under their group headings; the
        /// selected row marked "*"), and footer.
        /// </summary>
        private static void WalkList(ListView list, Screen screen)
        {
            if (list.IsPullToRefreshEnabled && list.RefreshAllowed)
                screen.Lists.Add(list);
            if (list.IsRefreshing)
                screen.Add("(refreshing)");
            if (list.HeaderElement != null)
                Walk(list.HeaderElement, screen, null, null);
            var items = (ITemplatedItemsList<Cell>)list.TemplatedItems;
            for (var group = 0; group < (list.IsGroupingEnabled ? items.Count : 1); group++)
            {
                var cells = list.IsGroupingEnabled ? items.GetGroup(group) : items;
                if (list.IsGroupingEnabled)
                    WalkCell(cells.HeaderContent, screen, "## ", null);
                for (var index = 0; index < cells.Count; index++)
                {
                    var (g, i, cell) = (group, index, cells[index]);
                    WalkCell(cell, screen, cell.BindingContext != null && cell.BindingContext == list.SelectedItem ? "* " : "> ", () =>
                    {
                        if (list.IsGroupingEnabled)
                            list.NotifyRowTapped(g, i, cell);
                        else
                            list.NotifyRowTapped(i, cell);
                    });
                }
            }
            if (list.FooterElement != null)
                Walk(list.FooterElement, screen, null, null);
        }

        private static void WalkCell(Cell cell, Screen screen, string prefix, Action tap)
        {
            var row = new List<string>();
            var taps = screen.Taps.Count;
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    Walk(viewCell.View, screen, tap, row);
                    break;
                case TextCell textCell:
                    foreach (var text in new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrWhiteSpace(t)))
                    {
                        row.Add(text);
                        if (tap != null)
                            screen.Taps.Add((text, tap));
                    }
                    break;
            }
            if (row.Count == 0)
                return;
            screen.Add(prefix + string.Join(" | ", row));
            if (tap != null && screen.Taps.Count == taps)
                screen.Taps.Add((row[0], tap));
        }

        /// <summary>Inline HTML as its text, cut short.</summary>
        private static string Short(string html)
        {
            var text = Regex.Replace(Regex.Replace(html, "<[^>]*>", " "), @"\s+", " ").Trim();
            return text.Length <= 60 ? text : text.Substring(0, 57) + "...";
        }

        private sealed class Screen
        {
            public readonly List<string> Lines = new List<string>();
            public readonly List<(string Name, Action Touch)> Taps = new List<(string, Action)>();
            public readonly List<(string Name, VisualElement Item)> Fields = new List<(string, VisualElement)>();
            public readonly List<ListView> Lists = new List<ListView>();
            public readonly List<ZXingScannerView> Scanners = new List<ZXingScannerView>();

            /// <summary>The latest label's text, which names a field without a placeholder of its own.</summary>
            public string Label;

            public void Add(string line) => Lines.Add(line);
        }
    }
}
