// Stands in for the phone's screen and touch: it shows the page on top (its title, toolbar items and the text of its
// visible elements), the open dialogs, and turns the user's commands (tap, type, back, the phone's settings) into the
// events the Android platform would send to the Forms elements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using StandIns;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Maps = Xamarin.Forms.GoogleMaps;

namespace AndroidHost
{
    /// <summary>
    /// The device's screen. Execute, Describe, Find, Tap and Type run on the main thread (inside StandIns.MainLoop);
    /// Send runs a command from any other thread through the loop.
    /// </summary>
    public class Screen
    {
        // The views an ItemsView (CarouselView) shows for its items, made from its ItemTemplate as its renderer would.
        private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        /// <summary>The page the user sees: the top modal page, else the main page's visible page (flyout when presented, detail, navigation top, tab).</summary>
        public Page CurrentPage
        {
            get
            {
                var page = Application.Current?.MainPage;
                if (page == null)
                {
                    return null;
                }
                page = page.Navigation.ModalStack.LastOrDefault() ?? page;
                while (true)
                {
                    switch (page)
                    {
                        case FlyoutPage flyout:
                            page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                            break;
                        case NavigationPage navigation when navigation.CurrentPage != null:
                            page = navigation.CurrentPage;
                            break;
                        case TabbedPage tabbed when tabbed.CurrentPage != null:
                            page = tabbed.CurrentPage;
                            break;
                        default:
                            return page;
                    }
                }
            }
        }

        /// <summary>Runs one user command (tap, type, enter, back, offline, online, theme, photo, notify, pushtoken, notifications) on the main thread; returns what the device says back, or null.</summary>
        public string Execute(string line)
        {
            var match = Regex.Match(line.Trim(), @"^(\S+)\s*(.*)$");
            var argument = match.Groups[2].Value.Trim();
            switch (match.Groups[1].Value.ToLowerInvariant())
            {
                case "tap":
                    return Tap(argument);
                case "type":
                    var parts = Regex.Match(argument, @"^(\S+)\s?(.*)$");
                    return Type(parts.Groups[1].Value, parts.Groups[2].Value);
                case "enter":
                    // The keyboard's action key (search, done) on the search bar or entry with that name.
                    var field = Find(argument);
                    (field as ISearchBarController)?.OnSearchButtonPressed();
                    (field as Entry)?.SendCompleted();
                    return field is SearchBar || field is Entry ? null : $"no search bar or entry called \"{argument}\" on the screen";
                case "back":
                    AndroidOS.Back();
                    return null;
                case "offline":
                    DeviceState.IsOnline = false;
                    return null;
                case "online":
                    DeviceState.IsOnline = true;
                    return null;
                case "theme":
                    // The system's light/dark setting: theme light | theme dark.
                    AndroidOS.SetSystemTheme(argument.Equals("dark", StringComparison.OrdinalIgnoreCase) ? "Dark" : "Light");
                    return null;
                case "photo":
                    // The picture the camera takes and the gallery hands back from now on.
                    var photo = System.IO.Path.GetFullPath(argument.Length == 0 ? "." : argument);
                    if (!System.IO.File.Exists(photo))
                    {
                        return $"no file \"{argument}\"";
                    }
                    DeviceState.PhotoPath = photo;
                    return null;
                case "notify":
                    // A push notification with this link and title arrives; tap <title> opens it.
                    var push = Regex.Match(argument, @"^(\S+)\s+(.+)$");
                    if (!push.Success)
                    {
                        return "notify <link> <title>";
                    }
                    DeviceState.ReceivePush(new Dictionary<string, object> { ["url"] = push.Groups[1].Value, ["title"] = push.Groups[2].Value });
                    return null;
                case "pushtoken":
                    // The push service hands the phone a new token.
                    if (argument.Length == 0)
                    {
                        return "pushtoken <token>";
                    }
                    DeviceState.PushToken = argument;
                    return null;
                case "notifications":
                    // The phone's setting that allows this app's notifications: notifications on | notifications off.
                    DeviceState.NotificationsAllowed = !argument.Equals("off", StringComparison.OrdinalIgnoreCase);
                    return null;
                case "":
                    return null;
                default:
                    return $"unknown command: {line} (tap <text or name>, type <name> <text>, enter <name>, back, offline, online, theme light|dark, photo <file>, "
                        + "notify <link> <title>, pushtoken <token>, notifications on|off, quit)";
            }
        }

        /// <summary>Runs a command through the main loop from another thread (tests) and waits until it ran.</summary>
        public string Send(string line)
        {
            string answer = null;
            var done = false;
            MainLoop.Post(() =>
            {
                answer = Execute(line);
                done = true;
            });
            MainLoop.RunUntil(() => done, TimeSpan.FromSeconds(30));
            return answer;
        }

        /// <summary>The screen as text: the page's title, its toolbar items, one line per visible element, and the open dialogs.</summary>
        public string Describe()
        {
            if (AndroidOS.OtherApp != null)
            {
                return $"== {AndroidOS.OtherApp} ==" + Environment.NewLine + "(another app; back returns to the app)";
            }
            var text = new StringBuilder();
            var page = CurrentPage;
            text.AppendLine($"== {Clean(page?.Title) ?? page?.GetType().Name ?? "(nothing on screen)"} ==");
            if (page != null)
            {
                var handles = Handles(page);
                var items = ToolbarItems(page).Select(i => $"[{Clean(i.Text) ?? handles[i]}]").ToList();
                if (items.Count > 0)
                {
                    text.AppendLine("toolbar: " + string.Join(" ", items));
                }
                foreach (var element in Visible(page).Where(e => !InCell(e)))
                {
                    var line = Line(element, handles);
                    if (!string.IsNullOrEmpty(line))
                    {
                        text.AppendLine(new string(' ', 2 * Math.Min(Depth(element, page), 3)) + line);
                    }
                }
            }
            foreach (var dialog in DeviceState.Dialogs)
            {
                text.AppendLine("dialog: " + dialog);
            }
            return text.ToString().TrimEnd();
        }

        /// <summary>The visible element (or toolbar item) whose x:Name is target, else whose text is target (exact, then contained); null if none.</summary>
        public Element Find(string target)
        {
            var page = CurrentPage;
            if (page == null)
            {
                return null;
            }
            var candidates = ToolbarItems(page).Cast<Element>().Concat(Visible(page)).ToList();
            var handles = Handles(page);
            return candidates.FirstOrDefault(e => e.StyleId == target || (handles.TryGetValue(e, out var handle) && handle == target))
                ?? candidates.FirstOrDefault(e => string.Equals(TextOf(e), target, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(e => TextOf(e)?.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// Taps a dialog button, a notification (by its text), a map pin, a link in a web view, a toolbar item, or the element
        /// with that text or name (the topmost view at its place that takes the touch); null when something took the tap.
        /// </summary>
        public string Tap(string target)
        {
            if (AndroidOS.OtherApp != null)
            {
                return CoveredByOtherApp;
            }
            if (DeviceState.Tap(target) || DeviceState.OpenNotification(target))
            {
                return null;
            }
            if (DeviceState.Dialogs.Any(d => d.Kind != "toast"))
            {
                return $"a dialog covers the screen; its buttons: {string.Join(", ", DeviceState.Dialogs.SelectMany(d => d.Buttons))}";
            }
            // A map takes taps on its pins (by label) and at a position ("lat,lon").
            var maps = Visible(CurrentPage).OfType<Maps.Map>().ToList();
            var pin = maps.SelectMany(m => m.Pins.Where(p => p.IsVisible).Select(p => (Map: m, Pin: p)))
                .FirstOrDefault(p => string.Equals(Clean(p.Pin.Label), target, StringComparison.OrdinalIgnoreCase));
            if (pin.Pin != null)
            {
                pin.Map.SendPinClicked(pin.Pin);
                return null;
            }
            var at = Regex.Match(target, @"^(-?[\d.]+)\s*,\s*(-?[\d.]+)$");
            if (at.Success && maps.Count > 0)
            {
                maps[0].SendTap(new Maps.Position(double.Parse(at.Groups[1].Value, CultureInfo.InvariantCulture), double.Parse(at.Groups[2].Value, CultureInfo.InvariantCulture)));
                return null;
            }
            // A link in a web view's content, by its text: the web view's Android client decides where it goes.
            var links = Visible(CurrentPage).OfType<WebView>().Select(w => (Web: w, View: NativeView(w))).Where(w => w.View != null)
                .SelectMany(w => Links(w.Web).Select(l => (w.View, l.Text, l.Url))).ToList();
            var link = links.FirstOrDefault(l => string.Equals(l.Text, target, StringComparison.OrdinalIgnoreCase));
            var element = link.View == null ? Find(target) : null;
            if (link.View == null && element == null)
            {
                link = links.FirstOrDefault(l => l.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
            }
            if (link.View != null)
            {
                AndroidOS.TapLink(link.View, link.Url);
                return null;
            }
            if (element == null)
            {
                return $"nothing called \"{target}\" on the screen";
            }
            if (element is MenuItem item)
            {
                ((IMenuItemController)item).Activate();
                return null;
            }
            // The touch goes to the topmost view at the element's place that reacts to it: a view laid over it in a grid
            // first, then the element; an input-transparent view lets it through to what lies under it.
            foreach (var current in AtPlace(element).Where(e => !PassesTouches(e)))
            {
                if (current is VisualElement visual && !visual.IsEnabled)
                {
                    return $"\"{target}\" is disabled";
                }
                switch (current)
                {
                    case Button button:
                        button.SendClicked();
                        return null;
                    case ImageButton imageButton:
                        imageButton.SendClicked();
                        return null;
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return null;
                    case CheckBox checkBox:
                        checkBox.IsChecked = !checkBox.IsChecked;
                        return null;
                    case RadioButton radio:
                        radio.IsChecked = true;
                        return null;
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        {
                            recognizer.SendTapped(view);
                        }
                        return null;
                    case Cell cell when cell.Parent is ListView list:
                        ITemplatedItemsList<Cell> rows = list.TemplatedItems;
                        if (!list.IsGroupingEnabled)
                        {
                            list.NotifyRowTapped(rows.IndexOf(cell), cell);
                            return null;
                        }
                        var group = Enumerable.Range(0, rows.Count).FirstOrDefault(g => rows.GetGroup(g).IndexOf(cell) >= 0, -1);
                        if (group < 0)
                        {
                            return $"\"{target}\" is a group header";
                        }
                        list.NotifyRowTapped(group, rows.GetGroup(group).IndexOf(cell), cell);
                        return null;
                }
            }
            return $"\"{target}\" does not react to a tap";
        }

        /// <summary>
        /// The views at the element's place, topmost first: at each grid around it, the visible, enabled children laid over it
        /// (later in the grid, sharing a cell that they fill), then it, then (when it lets touches through) those under
        /// it in that cell; then the parent, up to the page.
        /// </summary>
        private static List<Element> AtPlace(Element element)
        {
            var stack = new List<Element> { element };
            for (var child = element; !(child is Page) && child.Parent != null; child = child.Parent)
            {
                if (child.Parent is Grid grid && child is View view)
                {
                    var index = grid.Children.IndexOf(view);
                    var overlapping = grid.Children.Where(s => s != view && s.IsVisible && s.IsEnabled && Overlap(s, view)).Reverse().ToList();
                    stack.InsertRange(0, overlapping.Where(s => grid.Children.IndexOf(s) > index
                        && s.HorizontalOptions.Alignment == LayoutAlignment.Fill && s.VerticalOptions.Alignment == LayoutAlignment.Fill));
                    stack.AddRange(overlapping.Where(s => grid.Children.IndexOf(s) < index && PassesTouches(view)));
                }
                stack.Add(child.Parent);
            }
            return stack;
        }

        private static bool Overlap(View a, View b) =>
            Grid.GetRow(a) < Grid.GetRow(b) + Grid.GetRowSpan(b) && Grid.GetRow(b) < Grid.GetRow(a) + Grid.GetRowSpan(a)
            && Grid.GetColumn(a) < Grid.GetColumn(b) + Grid.GetColumnSpan(b) && Grid.GetColumn(b) < Grid.GetColumn(a) + Grid.GetColumnSpan(a);

        // Input-transparent views, and the children of an input-transparent layout that cascades it, take no touches.
        private static bool PassesTouches(Element element)
        {
            for (var current = element; current != null; current = current.Parent)
            {
                if (current is VisualElement visual && visual.InputTransparent && (current == element || !(current is Layout layout) || layout.CascadeInputTransparent))
                {
                    return true;
                }
            }
            return false;
        }

        private static string CoveredByOtherApp => $"{AndroidOS.OtherApp} covers the screen; back returns to the app";

        /// <summary>Types text into the entry, editor or search bar with that x:Name (or placeholder): its Text becomes text.</summary>
        public string Type(string name, string text)
        {
            if (AndroidOS.OtherApp != null)
            {
                return CoveredByOtherApp;
            }
            var input = Find(name) as InputView;
            if (input == null)
            {
                input = Visible(CurrentPage).OfType<InputView>().FirstOrDefault(i => string.Equals(i.Placeholder, name, StringComparison.OrdinalIgnoreCase));
            }
            if (input == null)
            {
                return $"no text field called \"{name}\" on the screen";
            }
            if (!input.IsEnabled || input.IsReadOnly)
            {
                return $"\"{name}\" does not take text";
            }
            input.Text = text;
            return null;
        }

        /// <summary>The page's visible elements, in order, with the cells of its lists and the item views of its carousels.</summary>
        public IEnumerable<Element> Visible(Element root)
        {
            if (root == null || (root is VisualElement visual && !visual.IsVisible))
            {
                yield break;
            }
            yield return root;
            foreach (var child in Children(root))
            {
                foreach (var element in Visible(child))
                {
                    yield return element;
                }
            }
        }

        private IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ListView list:
                    ITemplatedItemsList<Cell> templated = list.TemplatedItems;
                    var rows = list.IsGroupingEnabled
                        ? Enumerable.Range(0, templated.Count).Select(templated.GetGroup).SelectMany(g => new[] { g.HeaderContent }.Concat(g))
                        : templated;
                    return new[] { ((IListViewController)list).HeaderElement }.Concat(rows).Concat(new[] { ((IListViewController)list).FooterElement }).Where(e => e != null).ToList();
                case ViewCell cell:
                    return new[] { cell.View }.Where(v => v != null);
                case ItemsView items when items.ItemTemplate != null && items.ItemsSource != null:
                    var all = items.ItemsSource.Cast<object>().ToList();
                    var shown = items is CarouselView carousel ? all.Skip(carousel.Position).Take(1) : all;
                    return shown.Select(item => ItemView(items, item)).Where(v => v != null).ToList();
                default:
                    return ((IElementController)element).LogicalChildren.ToList();
            }
        }

        private View ItemView(ItemsView items, object item)
        {
            var views = _itemViews.GetOrCreateValue(items);
            if (!views.TryGetValue(item, out var view))
            {
                var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                view = template.CreateContent() as View;
                if (view != null)
                {
                    view.BindingContext = item;
                    view.Parent = items;
                }
                views[item] = view;
            }
            return view;
        }

        private static IEnumerable<ToolbarItem> ToolbarItems(Page page)
        {
            var items = new List<ToolbarItem>();
            for (Element current = page; current is Page p; current = current.Parent)
            {
                items.AddRange(p.ToolbarItems);
            }
            return items.Where(i => i.IsEnabled);
        }

        private static int Depth(Element element, Element root)
        {
            var depth = 0;
            for (var current = element; current != null && current != root; current = current.Parent)
            {
                if (current is Cell || current is ListView || current is ItemsView)
                {
                    depth++;
                }
            }
            return depth;
        }

        private static bool InCell(Element element)
        {
            for (var current = element.Parent; current != null; current = current.Parent)
            {
                if (current is Cell)
                {
                    return true;
                }
            }
            return false;
        }

        private static bool Tappable(Element element)
        {
            for (var current = element; current != null && !(current is Page); current = current.Parent)
            {
                if (current is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || current is Cell)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>How the user names the page's inputs: the x:Name, else kind#n (switch#2 is the second switch on screen).</summary>
        private Dictionary<Element, string> Handles(Page page)
        {
            var handles = new Dictionary<Element, string>();
            var counts = new Dictionary<string, int>();
            foreach (var element in ToolbarItems(page).Cast<Element>().Concat(Visible(page)))
            {
                var kind = element switch
                {
                    ToolbarItem _ => "toolbar",
                    Switch _ => "switch",
                    CheckBox _ => "check",
                    SearchBar _ => "search",
                    Entry _ => "entry",
                    Editor _ => "editor",
                    ImageButton _ => "button",
                    Button _ => "button",
                    View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                        && new[] { view }.Concat(Descendants(view)).All(e => TextOf(e) == null) => "tap",
                    _ => null
                };
                if (kind != null)
                {
                    counts[kind] = counts.TryGetValue(kind, out var n) ? n + 1 : 1;
                    handles[element] = string.IsNullOrEmpty(element.StyleId) ? $"{kind}#{counts[kind]}" : element.StyleId;
                }
            }
            return handles;
        }

        private string Line(Element element, Dictionary<Element, string> handles)
        {
            var handle = handles.TryGetValue(element, out var h) ? h : string.IsNullOrEmpty(element.StyleId) ? null : element.StyleId;
            string Tag(string kind) => handle == null ? $"[{kind}]" : handle.StartsWith(kind + "#") ? $"[{handle}]" : $"[{kind} {handle}]";
            string Input(string kind, string text, string placeholder) =>
                $"{Tag(kind)} {text}{(placeholder == null ? "" : $" ({placeholder})")}".TrimEnd();
            switch (element)
            {
                case View view when handle != null && handle == element.StyleId | handle.StartsWith("tap#") && !(view is Button || view is ImageButton)
                    && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && new[] { view }.Concat(Descendants(view)).All(e => TextOf(e) == null):
                    return $"» ({handle})";
                case Label label:
                    var text = TextOf(label);
                    return string.IsNullOrEmpty(text) ? null : (Tappable(label) ? "» " : "") + text;
                case Button button:
                    return (TextOf(button) == null ? Tag("button") : $"[button] {TextOf(button)}") + (button.IsEnabled ? "" : " (disabled)");
                case ImageButton imageButton:
                    return Tag("button");
                case Switch toggle:
                    return $"{Tag("switch")} {(toggle.IsToggled ? "on" : "off")}";
                case CheckBox checkBox:
                    return $"{Tag("check")} {(checkBox.IsChecked ? "on" : "off")}";
                case RadioButton radio:
                    return $"({(radio.IsChecked ? "•" : " ")}) {Clean(radio.Content?.ToString())}";
                case SearchBar search:
                    return Input("search", Clean(search.Text), Clean(search.Placeholder));
                case Entry entry:
                    return Input("entry", entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : Clean(entry.Text), Clean(entry.Placeholder));
                case Editor editor:
                    return Input("editor", Clean(editor.Text), Clean(editor.Placeholder));
                case TextCell cell:
                    return "» " + string.Join(" | ", new[] { Clean(cell.Text), Clean(cell.Detail) }.Where(t => !string.IsNullOrEmpty(t)));
                case ViewCell cell:
                    // A list row is one line: the text of what it shows.
                    var parts = Visible(cell.View).Select(e => Line(e, handles)).Where(l => !string.IsNullOrEmpty(l)).Select(l => l.TrimStart('»', ' '));
                    return "» " + string.Join(" | ", parts);
                case Maps.Map map:
                    var pins = map.Pins.Where(p => p.IsVisible).ToList();
                    return $"[map] {pins.Count} pins{(map.SelectedPin != null ? ", selected: " + Clean(map.SelectedPin.Label) : "")}"
                        + string.Concat(pins.Take(30).Select(p => Environment.NewLine + "  » " + Clean(p.Label))) + (pins.Count > 30 ? Environment.NewLine + "  …" : "");
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "[busy]" : null;
                case WebView web when NativeView(web) is { Url: string loaded }:
                    return "[web] " + loaded;
                case WebView web when web.Source is HtmlWebViewSource html:
                    var plain = Clean(Regex.Replace(Regex.Replace(html.Html ?? "", "(?s)<(style|script)[^>]*>.*?</\\1>|<[^>]*>", " "), @"\s+", " "));
                    return "[web] " + (plain?.Length > 300 ? plain.Substring(0, 300) + "…" : plain)
                        + string.Concat(Links(web).Select(l => Environment.NewLine + "  » " + l.Text));
                case WebView web when web.Source is UrlWebViewSource url:
                    return "[web] " + url.Url;
                default:
                    return null;
            }
        }

        // The Android web view the platform made for the element; null until it is drawn.
        private static global::Android.Webkit.WebView NativeView(WebView web) =>
            (Xamarin.Forms.Platform.Android.Platform.GetRenderer(web) as Xamarin.Forms.Platform.Android.WebViewRenderer)?.Control;

        // The links of the web view's HTML content, while it shows it: their text and address.
        private static IEnumerable<(string Text, string Url)> Links(WebView web) =>
            NativeView(web)?.Url == null && web.Source is HtmlWebViewSource html
                ? Regex.Matches(html.Html ?? "", @"(?is)<a\s[^>]*?href\s*=\s*(['""])(.*?)\1[^>]*>(.*?)</a>")
                    .Select(m => (Text: Clean(WebUtility.HtmlDecode(Regex.Replace(m.Groups[3].Value, "<[^>]*>", " "))), Url: WebUtility.HtmlDecode(m.Groups[2].Value)))
                    .Where(l => l.Text != null)
                : Enumerable.Empty<(string, string)>();

        private static IEnumerable<Element> Descendants(Element element) =>
            ((IElementController)element).LogicalChildren.SelectMany(c => new[] { c }.Concat(Descendants(c)));

        private static string TextOf(Element element) => element switch
        {
            Label label => Clean(label.Text ?? label.FormattedText?.ToString()),
            Button button => Clean(button.Text),
            MenuItem item => Clean(item.Text),
            TextCell cell => Clean(cell.Text),
            InputView input => Clean(input.Text),
            _ => null
        };

        // Icon-font glyphs (private use characters) show as pictures, not text.
        private static string Clean(string text)
        {
            if (text == null)
            {
                return null;
            }
            var clean = Regex.Replace(new string(text.Where(c => c < '\uE000' || c > '\uF8FF').ToArray()), @"\s+", " ").Trim();
            return clean.Length == 0 ? null : clean;
        }
    }
}
