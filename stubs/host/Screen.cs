// Stand-in for the phone's screen, touch and sensors (which can't be had here): a text screen over the
// Xamarin.Forms elements that Application.Current.MainPage shows, driven one command a line:
// show, tap TEXT, type FIELD TEXT, swipe left|right, back, open URL, answer BUTTON, gps LAT,LNG, photo PATH,
// beacon ID DISTANCE, scan CODE (the text of the code held before the open camera), sleep, resume, quit.
// Lines starting with # are skipped.
// Tests can call Show, Tap, Type, Swipe, Back, Answer and Scan directly; each runs on the main thread.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Gem2Go.Host
{
    public static class Screen
    {
        // What the commands set for the phone's sensors and pickers; AppDelegates reads them.
        public static (double Lat, double Lng)? Gps;
        public static string PhotoPath;
        public static readonly Dictionary<string, double> Beacons = new Dictionary<string, double>();

        // Passes a link to the app (App.loadContentFromUrl), set by the start.
        public static Action<string> OpenUrl;

        // What Show returned last.
        public static string LastShown;

        static readonly List<Dialog> dialogs = new List<Dialog>();
        static readonly ConditionalWeakTable<Element, Dictionary<object, View>> realized = new ConditionalWeakTable<Element, Dictionary<object, View>>();

        class Dialog
        {
            public string Title;
            public string Text;
            public string[] Buttons;
            public Action<string> Answer;
        }

        // One element on the screen: the text it shows, what tap and type do with it, and its depth in
        // the tree (its subtree is the items after it that are deeper).
        class Item
        {
            public int Depth;
            public string Text;
            public string Line;
            public bool Row;
            public string Name;
            public Action Tap;
            public Action<string> Fill;
            // A field found by its name only, which takes no label before it (a rating's stars).
            public bool ByNameOnly;
            public Func<string, bool> Scan;
        }

        class NotFound : Exception
        {
            public NotFound(string message) : base(message)
            {
            }
        }

        // Reads commands until quit or the end of the input.
        public static void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                Platform.WaitIdle();
                if (!Execute(line))
                    break;
            }
        }

        // Runs one command line and prints what it shows; false for quit.
        public static bool Execute(string line)
        {
            line = line.Trim();
            if (line == "" || line.StartsWith("#"))
                return true;
            int space = line.IndexOf(' ');
            string command = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (command)
                {
                    case "show":
                        Console.Write(Show());
                        break;
                    case "tap":
                        Tap(rest);
                        break;
                    case "type":
                        TypeCommand(rest);
                        break;
                    case "swipe":
                        if (rest != "left" && rest != "right")
                            throw new FormatException();
                        Swipe(rest == "left");
                        break;
                    case "back":
                        if (!Back())
                            Console.WriteLine("the app did not take the back button: a phone would close it");
                        break;
                    case "answer":
                        Answer(rest);
                        break;
                    case "open":
                        if (OpenUrl == null)
                            throw new NotFound("no app is started");
                        Platform.Run(() => OpenUrl(rest));
                        break;
                    case "sleep":
                        Platform.Run(() => Application.Current.SendSleep());
                        break;
                    case "resume":
                        Platform.Run(() => Application.Current.SendResume());
                        break;
                    case "gps":
                        string[] latLng = rest.Split(',');
                        Gps = (double.Parse(latLng[0], CultureInfo.InvariantCulture), double.Parse(latLng[1], CultureInfo.InvariantCulture));
                        break;
                    case "photo":
                        if (!File.Exists(rest))
                            throw new NotFound("no file " + rest);
                        PhotoPath = rest;
                        break;
                    case "scan":
                        Console.WriteLine(Scan(rest) ? "code taken" : "code refused");
                        break;
                    case "beacon":
                        string[] beacon = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        Beacons[beacon[0]] = double.Parse(beacon[1], CultureInfo.InvariantCulture);
                        break;
                    case "quit":
                        return false;
                    default:
                        Console.WriteLine("unknown command: " + command);
                        break;
                }
            }
            catch (NotFound e)
            {
                Console.WriteLine(e.Message);
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                Console.WriteLine("can't read: " + line);
            }
            catch (Exception e)
            {
                Platform.Report(e);
            }
            return true;
        }

        // What the screen shows now, a line for each element, open dialogs first.
        public static string Show()
        {
            return Platform.Run(() =>
            {
                var sb = new StringBuilder();
                lock (dialogs)
                    foreach (Dialog d in dialogs)
                        sb.Append(DialogText(d));
                List<Item> items = Items();
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].Row)
                    {
                        sb.AppendLine("- " + string.Join(" | ", Texts(items, i)));
                        i = SubtreeEnd(items, i) - 1;
                    }
                    else if (items[i].Line != null)
                        sb.AppendLine(items[i].Line);
                }
                return LastShown = sb.ToString();
            });
        }

        // Taps the element that shows text: exactly, else containing it; of nested ones the innermost.
        public static void Tap(string text)
        {
            Platform.Run(() =>
            {
                List<Item> items = Items();
                int found = FindTap(items, text, true);
                if (found < 0)
                    found = FindTap(items, text, false);
                if (found < 0)
                    throw new NotFound("nothing to tap shows \"" + text + "\"");
                items[found].Tap();
            });
        }

        // Fills the field found by its placeholder (or name) or by the text before it.
        public static void Type(string field, string text)
        {
            Platform.Run(() =>
            {
                List<Item> items = Items();
                Item item = FindField(items, field, true) ?? FindField(items, field, false);
                if (item == null)
                    throw new NotFound("no field \"" + field + "\"");
                item.Fill(text);
            });
        }

        // A horizontal swipe across the middle of the screen, to the left or to the right, handed to the
        // app as the phone's page renderer hands a fling: to MainPage.GestureMovement (first and last
        // touch, velocity), unless the app has taken the page's swipes off (RemovePanGestureRecognizer,
        // a zoomed photo).
        public static void Swipe(bool left)
        {
            Platform.Run(() =>
            {
                if (!(TopPage() is Gem2Go.views.MainPage page))
                    throw new NotFound("the screen takes no swipe");
                if (page.RemovePanGestureRecognizer)
                    return;
                double width = LayoutSettings.appContainerWidth, y = LayoutSettings.appContainerHeight / 2;
                Point start = new Point(width * (left ? 5 : 1) / 6, y), end = new Point(width * (left ? 1 : 5) / 6, y);
                page.GestureMovement(start, end, left ? -1000 : 1000, 0);
            });
        }

        // Holds a code before the camera the screen shows: the scanner reads its text (in the first
        // format it looks for); whether the app took it.
        public static bool Scan(string code)
        {
            return Platform.Run(() =>
            {
                Item camera = Items().FirstOrDefault(i => i.Scan != null);
                if (camera == null)
                    throw new NotFound("no camera is shown");
                return camera.Scan(code);
            });
        }

        // Sends the back button to the page on top; false if the app did not take it.
        public static bool Back()
        {
            return Platform.Run(() => TopPage()?.SendBackButtonPressed() ?? false);
        }

        // Shows a dialog until the answer command picks one of its buttons; answer runs on the main thread.
        public static void Ask(string title, string text, string[] buttons, Action<string> answer)
        {
            var d = new Dialog { Title = title, Text = text, Buttons = buttons, Answer = answer };
            Console.Write(DialogText(d));
            if (buttons.Length > 0)
                lock (dialogs)
                    dialogs.Add(d);
        }

        // Closes the open dialogs unanswered, as a phone does when it ends the app.
        public static void CloseDialogs()
        {
            lock (dialogs)
                dialogs.Clear();
        }

        // Answers the oldest open dialog with its button named button.
        public static void Answer(string button)
        {
            Dialog d;
            string chosen;
            lock (dialogs)
            {
                d = dialogs.FirstOrDefault();
                if (d == null)
                    throw new NotFound("no dialog is open");
                chosen = d.Buttons.FirstOrDefault(b => Same(b, button));
                if (chosen == null)
                    throw new NotFound("the dialog has no button " + button + ", only " + string.Join(", ", d.Buttons));
                dialogs.Remove(d);
            }
            Platform.Run(() => d.Answer?.Invoke(chosen));
        }

        static string DialogText(Dialog d)
        {
            return "dialog: " + d.Title + Environment.NewLine + "  " + d.Text + Environment.NewLine
                + "  " + string.Join(" ", d.Buttons.Select(b => "[" + b + "]")) + Environment.NewLine;
        }

        // type FIELD TEXT: FIELD in quotes, else the longest run of first words that names a field.
        static void TypeCommand(string rest)
        {
            if (rest.StartsWith("\""))
            {
                int end = rest.IndexOf('"', 1);
                Type(rest.Substring(1, end - 1), rest.Substring(end + 1).Trim());
                return;
            }
            string[] words = rest.Split(' ');
            List<Item> items = Platform.Run(Items);
            for (int n = words.Length - 1; n > 1; n--)
            {
                string field = string.Join(" ", words.Take(n));
                if (FindField(items, field, true) != null)
                {
                    Type(field, string.Join(" ", words.Skip(n)));
                    return;
                }
            }
            Type(words[0], string.Join(" ", words.Skip(1)));
        }

        static int FindTap(List<Item> items, string text, bool exact)
        {
            int found = -1;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Tap == null || !TapTexts(items, i).Any(t => exact ? Same(t, text) : Contains(t, text)))
                    continue;
                // The first match, or one inside the match so far.
                if (found < 0 || i < SubtreeEnd(items, found))
                    found = i;
            }
            return found;
        }

        // A tappable's texts: its own and its subtree's; with none, those of the elements beside it
        // (not those of another tappable beside it, which are that one's).
        static IEnumerable<string> TapTexts(List<Item> items, int i)
        {
            List<string> texts = Texts(items, i);
            if (texts.Count > 0)
                return texts.Append(string.Join(" ", texts));
            int parent = i - 1;
            while (parent >= 0 && items[parent].Depth >= items[i].Depth)
                parent--;
            if (parent < 0)
                return texts;
            for (int j = parent; j < SubtreeEnd(items, parent); j++)
            {
                if (j != parent && items[j].Tap != null)
                    j = SubtreeEnd(items, j) - 1;
                else if (!string.IsNullOrEmpty(items[j].Text))
                    texts.Add(items[j].Text);
            }
            return texts;
        }

        static Item FindField(List<Item> items, string field, bool exact)
        {
            Func<string, bool> match = t => t != null && (exact ? Same(t, field) : Contains(t, field));
            string before = null;
            Item byLabel = null;
            foreach (Item item in items)
            {
                if (item.Fill != null)
                {
                    if (match(item.Name))
                        return item;
                    if (byLabel == null && !item.ByNameOnly && match(before))
                        byLabel = item;
                }
                else if (item.Text != null)
                    before = item.Text;
            }
            return byLabel;
        }

        static List<string> Texts(List<Item> items, int i)
        {
            var texts = new List<string>();
            for (int j = i; j < SubtreeEnd(items, i); j++)
                if (!string.IsNullOrEmpty(items[j].Text))
                    texts.Add(items[j].Text);
            return texts;
        }

        static int SubtreeEnd(List<Item> items, int i)
        {
            int end = i + 1;
            while (end < items.Count && items[end].Depth > items[i].Depth)
                end++;
            return end;
        }

        static bool Same(string a, string b)
        {
            return string.Equals(Normal(a), Normal(b), StringComparison.OrdinalIgnoreCase);
        }

        static bool Contains(string a, string b)
        {
            return Normal(a).Contains(Normal(b), StringComparison.OrdinalIgnoreCase);
        }

        static string Normal(string s)
        {
            return Regex.Replace(s ?? "", @"\s+", " ").Trim();
        }

        static Page TopPage()
        {
            Page page = Application.Current?.MainPage;
            return page?.Navigation.ModalStack.LastOrDefault() ?? page;
        }

        static List<Item> Items()
        {
            var items = new List<Item>();
            Page page = TopPage();
            if (page != null)
                Collect(page, 0, items);
            return items;
        }

        // Walks what the element shows, in order, adding an item for each element.
        static void Collect(Element e, int depth, List<Item> items)
        {
            if (e is VisualElement ve && (!ve.IsVisible || ve.Opacity <= 0))
                return;
            var item = new Item { Depth = depth };
            items.Add(item);
            if (e is View view && view.IsEnabled)
            {
                var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (taps.Count > 0)
                    item.Tap = () => taps.ForEach(t => t.SendTapped(view));
            }
            string name = Name(e);
            switch (e)
            {
                case NavigationPage navigation:
                    Collect(navigation.CurrentPage, depth + 1, items);
                    return;
                case FlyoutPage flyout:
                    if (flyout.IsPresented)
                        Collect(flyout.Flyout, depth + 1, items);
                    Collect(flyout.Detail, depth + 1, items);
                    return;
                case MultiPage<Page> tabs:
                    Collect(tabs.CurrentPage, depth + 1, items);
                    return;
                case Label label:
                    item.Text = Shown(LabelText(label)) ?? name;
                    item.Line = item.Text;
                    if (label.FormattedText != null)
                        foreach (Span span in label.FormattedText.Spans)
                        {
                            var taps = span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                            if (taps.Count > 0 && Shown(span.Text) != null)
                                items.Add(new Item { Depth = depth + 1, Text = Shown(span.Text), Tap = () => taps.ForEach(t => t.SendTapped(label)) });
                        }
                    return;
                case Button button:
                    item.Text = Shown(button.Text) ?? name;
                    item.Line = "[" + item.Text + "]";
                    if (button.IsEnabled)
                        item.Tap = button.SendClicked;
                    return;
                case ImageButton imageButton:
                    item.Text = name;
                    item.Line = "[" + name + "]";
                    if (imageButton.IsEnabled)
                        item.Tap = imageButton.SendClicked;
                    return;
                case InputView input:
                    item.Name = name ?? Shown(input.Placeholder);
                    string shown = input is Entry entry && entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : input.Text;
                    item.Line = "[" + (item.Name == null ? "" : item.Name + ": ") + shown + "]";
                    if (input.IsEnabled && !input.IsReadOnly)
                        item.Fill = text => input.Text = text;
                    return;
                case Picker picker:
                    item.Name = name ?? picker.Title;
                    item.Line = "[" + item.Name + ": " + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "") + " v]";
                    item.Fill = text => picker.SelectedIndex = picker.Items.IndexOf(picker.Items.First(i => Same(i, text)));
                    return;
                case Syncfusion.SfRating.XForms.SfRating rating:
                    // The stars the rating holds; a touch on a star sets that many (0: before the first).
                    item.Name = name ?? "rating";
                    item.ByNameOnly = true;
                    item.Line = "[" + item.Name + ": " + rating.Value + " of " + rating.ItemCount + " stars]";
                    item.Fill = text =>
                    {
                        int stars = int.Parse(text);
                        if (stars < 0 || stars > rating.ItemCount)
                            throw new NotFound("the rating has " + rating.ItemCount + " stars");
                        rating.Value = stars;
                    };
                    return;
                case DatePicker date:
                    item.Name = name;
                    item.Line = "[" + name + ": " + date.Date.ToString("yyyy-MM-dd") + "]";
                    item.Fill = text => date.Date = DateTime.Parse(text, CultureInfo.InvariantCulture);
                    return;
                case Switch toggle:
                    item.Text = name;
                    item.Line = (toggle.IsToggled ? "[x]" : "[ ]") + (name == null ? "" : " " + name);
                    item.Tap = () => toggle.IsToggled = !toggle.IsToggled;
                    return;
                case CheckBox check:
                    item.Text = name;
                    item.Line = (check.IsChecked ? "[x]" : "[ ]") + (name == null ? "" : " " + name);
                    item.Tap = () => check.IsChecked = !check.IsChecked;
                    return;
                case Image image:
                    item.Text = name;
                    item.Line = name == null ? null : "(" + name + ")";
                    return;
                case WebView web:
                    CollectWeb(web, depth, item, items);
                    return;
                case Gem2Go.VideoViewRender player:
                    // The phone's video player plays the address it was given.
                    item.Line = "video: " + player.FileSource;
                    return;
                case Gem2Go.QrScanRender scanner:
                    item.Line = "(camera)";
                    item.Scan = code => scanner.ScanResultHandle(new ZXing.Result(code, null, null, scanner.Formats?.FirstOrDefault() ?? ZXing.BarcodeFormat.QR_CODE));
                    return;
                case Map map:
                    item.Line = "map" + (map.VisibleRegion == null ? "" : string.Format(CultureInfo.InvariantCulture, " at {0:0.#####},{1:0.#####}", map.VisibleRegion.Center.Latitude, map.VisibleRegion.Center.Longitude));
                    foreach (Pin pin in map.Pins)
                        items.Add(new Item { Depth = depth + 1, Text = pin.Label, Line = string.Format(CultureInfo.InvariantCulture, "pin: {0} ({1:0.#####},{2:0.#####})", pin.Label, pin.Position.Latitude, pin.Position.Longitude) });
                    // The app's own map draws its type and its pinData (the phone's map renderer does).
                    if (map is Gem2Go.MapViewRender appMap)
                    {
                        item.Line += " (" + (appMap.ShowBaseMap ? "base map" : map.MapType.ToString().ToLowerInvariant()) + ")";
                        foreach (Gem2Go.mapViewDataPin pin in appMap.pinData ?? new List<Gem2Go.mapViewDataPin>())
                            items.Add(new Item { Depth = depth + 1, Text = pin.PinTitle, Line = string.Format(CultureInfo.InvariantCulture, "pin: {0} ({1:0.#####},{2:0.#####})", pin.PinTitle, pin.Latitude, pin.Longitude) });
                    }
                    return;
                case Gem2Go.WikitudeRender ar:
                    // The phone's AR renderer shows the pins it is given around the camera picture.
                    item.Line = "AR: " + string.Join(", ", (ar.pins ?? new List<Gem2Go.mapViewDataPin>()).Select(p => string.Format(CultureInfo.InvariantCulture, "{0} ({1:0.#####},{2:0.#####})", p.PinTitle, p.Latitude, p.Longitude)));
                    return;
                case ListView list:
                    CollectList(list, depth, items);
                    return;
                case ItemsView itemsView:
                    foreach (object row in itemsView.ItemsSource ?? new object[0])
                    {
                        View content = Realize(itemsView, row, itemsView.ItemTemplate);
                        var rowItem = new Item { Depth = depth + 1, Row = true };
                        if (itemsView is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
                            rowItem.Tap = () => selectable.SelectedItem = row;
                        items.Add(rowItem);
                        if (content != null)
                            Collect(content, depth + 2, items);
                        else
                            items.Add(new Item { Depth = depth + 2, Text = row?.ToString() });
                    }
                    return;
                case CarouselViewControl carousel:
                    object page = carousel.ItemsSource?.Cast<object>().ElementAtOrDefault(carousel.Position);
                    if (page != null && carousel.ItemTemplate != null)
                        Collect(Realize(carousel, page, carousel.ItemTemplate), depth + 1, items);
                    return;
            }
            if (name != null && !(e is Page))
            {
                item.Text = name;
                item.Line = "(" + name + ")";
            }
            foreach (Element child in ((IElementController)e).LogicalChildren)
                Collect(child, depth + 1, items);
        }

        static void CollectList(ListView list, int depth, List<Item> items)
        {
            CollectHeader(list.Header, depth, items);
            ITemplatedItemsList<Cell> cells = list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < cells.Count; g++)
                {
                    ITemplatedItemsList<Cell> group = cells.GetGroup(g);
                    string title = Shown((group.HeaderContent as TextCell)?.Text ?? group.Name);
                    if (group.HeaderContent is ViewCell header && header.View != null)
                        Collect(header.View, depth + 1, items);
                    else if (title != null)
                        items.Add(new Item { Depth = depth + 1, Text = title, Line = "# " + title });
                    for (int i = 0; i < group.Count; i++)
                        CollectCell(list, g, i, group[i], depth, items);
                }
            }
            else
            {
                for (int i = 0; i < cells.Count; i++)
                    CollectCell(list, -1, i, cells[i], depth, items);
            }
            CollectHeader(list.Footer, depth, items);
        }

        static void CollectHeader(object header, int depth, List<Item> items)
        {
            if (header is View view)
                Collect(view, depth + 1, items);
            else if (header != null)
                items.Add(new Item { Depth = depth + 1, Text = header.ToString(), Line = header.ToString() });
        }

        static void CollectCell(ListView list, int group, int index, Cell cell, int depth, List<Item> items)
        {
            var row = new Item { Depth = depth + 1, Row = true };
            if (cell.IsEnabled)
                row.Tap = () =>
                {
                    if (group < 0)
                        list.NotifyRowTapped(index, cell);
                    else
                        list.NotifyRowTapped(group, index, cell);
                };
            items.Add(row);
            switch (cell)
            {
                case TextCell text:
                    items.Add(new Item { Depth = depth + 2, Text = Shown(text.Text) });
                    items.Add(new Item { Depth = depth + 2, Text = Shown(text.Detail) });
                    break;
                case SwitchCell toggle:
                    items.Add(new Item { Depth = depth + 2, Text = toggle.On ? "[x]" : "[ ]" });
                    items.Add(new Item { Depth = depth + 2, Text = Shown(toggle.Text) });
                    row.Tap = () => toggle.On = !toggle.On;
                    break;
                case EntryCell entry:
                    row.Row = false;
                    items.Add(new Item { Depth = depth + 2, Name = entry.Label ?? entry.Placeholder, Line = "[" + (entry.Label ?? entry.Placeholder) + ": " + entry.Text + "]", Fill = t => entry.Text = t });
                    break;
                case ViewCell viewCell when viewCell.View != null:
                    Collect(viewCell.View, depth + 2, items);
                    break;
            }
        }

        // A web view shows its page's text; its links can be tapped and go to the app as a navigation.
        static void CollectWeb(WebView web, int depth, Item item, List<Item> items)
        {
            // The phone's PDF renderer shows the file at Uri and reports it loaded (Navigated).
            if (web is Gem2Go.PdfWebViewRender pdf)
            {
                item.Line = "pdf: " + pdf.Uri;
                ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, web.Source, pdf.Uri, WebNavigationResult.Success));
                return;
            }
            if (web.Source is UrlWebViewSource url)
            {
                item.Line = "web: " + url.Url;
                return;
            }
            // The app's WebViewRender is drawn by the phone's renderer from its HtmlBodyContent.
            string html = (web as Gem2Go.WebViewRender)?.HtmlBodyContent ?? (web.Source as HtmlWebViewSource)?.Html;
            item.Text = Shown(HtmlText(html));
            item.Line = item.Text == null ? null : "web: " + item.Text;
            foreach (Match link in Regex.Matches(html ?? "", @"<a\s[^>]*href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                string href = WebUtility.HtmlDecode(link.Groups[1].Value);
                items.Add(new Item
                {
                    Depth = depth + 1,
                    Text = Shown(HtmlText(link.Groups[2].Value)) ?? href,
                    Tap = () =>
                    {
                        ((IWebViewController)web).SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, href));
                        // The phone's renderer asks the app's WebViewRender whether to follow the link.
                        if (web is Gem2Go.WebViewRender render && Uri.TryCreate(href, UriKind.Absolute, out Uri to))
                            render.CheckNavigation(to);
                    }
                });
            }
        }

        // The view a template makes for an item of a collection, made once and kept.
        static View Realize(Element owner, object row, DataTemplate template)
        {
            if (template == null)
                return null;
            Dictionary<object, View> views = realized.GetOrCreateValue(owner);
            if (!views.TryGetValue(row, out View view))
            {
                if (template is DataTemplateSelector selector)
                    template = selector.SelectTemplate(row, owner);
                object content = template.CreateContent();
                view = content as View ?? (content as ViewCell)?.View;
                view.BindingContext = row;
                view.Parent = owner;
                views[row] = view;
            }
            return view;
        }

        static string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return label.TextType == TextType.Html ? HtmlText(label.Text) : label.Text;
        }

        static string HtmlText(string html)
        {
            if (html == null)
                return null;
            string text = Regex.Replace(html, @"<(script|style)[^>]*>.*?</\1>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"<[^>]*>", " ");
            return WebUtility.HtmlDecode(text);
        }

        // The text as shown, without icon font glyphs (private use characters); null if nothing is left.
        static string Shown(string text)
        {
            if (text == null)
                return null;
            text = Normal(new string(text.Where(c => c < '\uE000' || c > '\uF8FF').ToArray()));
            return text == "" ? null : text;
        }

        // The element's accessible name: its automation name, or the app's AltText on its icons and images.
        static string Name(Element e)
        {
            string name = AutomationProperties.GetName(e) ?? e.GetType().GetProperty("AltText")?.GetValue(e) as string;
            return Shown(name);
        }
    }
}
