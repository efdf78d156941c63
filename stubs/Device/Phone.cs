// The host's part (stands in for the phone running the app): starts an Android app on the Android stand-in as the
// launcher would, prints what is on its screen and runs a person's (or a test's) commands: taps, typing, menus,
// list rows, back/up, swipes, opening a file from another app.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;

namespace Device
{
    public class Phone
    {
        public const string Commands = "tap <id|text>, rowtap <list> <n> <id|text>, type <id> <text>, done <id>, check <id>, menu <id|title>, " +
            "row <list> <n>, longrow <list> <n>, swipe left|right, refresh [id], link <webview> <id|text|href>, back, up, open <path>, screen, wait <seconds>, quit";

        static readonly int[] DrawerGravities = { 3, 5, 8388611, 8388613 };
        int _toastFrom, _intentFrom, _crashFrom, _toastTo, _intentTo, _crashTo;
        bool _busy;

        public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public bool IsClosed => AndroidHost.CurrentActivity == null;

        // Installs and starts the app, then taps its icon: the MainLauncher activity comes up.
        public void Start(Assembly app)
        {
            _toastFrom = _intentFrom = _crashFrom = _toastTo = _intentTo = _crashTo = 0;
            AndroidHost.Start(app);
            AndroidHost.LaunchMainActivity();
            Idle();
        }

        public void Stop() => AndroidHost.Stop();

        public string Screen() => AndroidHost.Invoke(Print);

        // Runs one command and waits until the app is idle; answers the screen then, or a one-line error.
        public string Run(string command)
        {
            var (verb, rest) = Split((command ?? "").Trim());
            verb = verb.ToLowerInvariant();
            if (verb is "" or "screen") return Screen();
            if (verb == "quit") return "";
            Action act = null;
            if (verb == "wait")
            {
                if (!double.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0) return "error: wait <seconds>\n";
                act = () => Thread.Sleep(TimeSpan.FromSeconds(seconds));
            }
            else if (AndroidHost.Invoke(() => Prepare(verb, rest, out act)) is { } error) return "error: " + error + "\n";
            _toastFrom = _toastTo; _intentFrom = _intentTo; _crashFrom = _crashTo;
            if (verb == "wait") act(); else AndroidHost.RunOnUiThread(act);
            Idle();
            return Screen();
        }

        void Idle() => _busy = !AndroidHost.WaitForIdle(IdleTimeout);

        static (string, string) Split(string s)
        {
            int sp = s.IndexOf(' ');
            return sp < 0 ? (s, "") : (s.Substring(0, sp), s.Substring(sp + 1).Trim());
        }

        // Finds what the command acts on (on the UI thread) and gives back the action to post, or an error.
        string Prepare(string verb, string rest, out Action act)
        {
            act = null;
            if (IsClosed && verb != "open") return "the app is closed";
            var (first, tail) = Split(rest);
            View v;
            switch (verb)
            {
                case "tap":
                case "check":
                    if ((v = Find(Touchable(), rest)) == null) return NoView(rest);
                    if (verb == "check" && v is not CompoundButton) return rest + " is not a check box or switch";
                    if (!v.Enabled) return rest + " is disabled";
                    act = () => AndroidHost.Tap(v);
                    return null;
                case "type":
                case "done":
                    if ((v = Find(Touchable(), first)) == null) return NoView(first);
                    if (v is not EditText e) return first + " is not a text field";
                    if (!e.Enabled) return first + " is disabled";
                    // "type" replaces the field's whole text in one assignment, so the cursor
                    // position and any existing text play no part, unlike typing through an input
                    // method on a real phone, where keys go in at the cursor.
                    act = verb == "type" ? () => e.Text = tail : () => e.OnEditorAction(ImeAction.Done);
                    return null;
                case "row":
                case "longrow":
                case "rowtap":
                    if ((v = Find(Touchable(), first)) == null) return NoView(first);
                    if (v is not AdapterView list) return first + " is not a list";
                    var (nText, target) = Split(tail);
                    if (!int.TryParse(nText, out var n) || n < 0 || n >= list.Count) return $"{first} has {list.Count} rows (0..{list.Count - 1})";
                    if (!list.Enabled) return first + " is disabled";
                    // The row is built fresh by the adapter with no recycled view, not taken from
                    // the list's shown children. A tap with "rowtap" therefore lands on a view
                    // that is not attached to the list, while a finger on a device touches the row
                    // that is on screen.
                    var row = RowView(list, n);
                    if (verb == "rowtap")
                    {
                        if ((v = Find(Shown(row).Prepend(row), target)) == null) return NoView(target) + " in row " + n;
                        if (!v.Enabled) return target + " is disabled";
                        act = () => AndroidHost.Tap(v);
                        return null;
                    }
                    long id = AdapterOf(list)?.GetItemId(n) ?? n;
                    act = verb == "row" ? () => list.PerformItemClick(row, n, id) : () => list.PerformItemLongClick(row, n, id);
                    return null;
                case "menu":
                    var mode = AndroidHost.CurrentActionMode;
                    // Items lists submenu items next to their parents, so "menu" can pick a
                    // submenu item directly. On a device the submenu has to be opened first.
                    var items = Items(mode != null ? mode.Menu : AndroidHost.OptionsMenu).ToList();
                    var item = Match(items, i => Name(i.ItemId), i => i.Title, rest);
                    if (item == null) return $"no {(mode != null ? "action mode" : "menu")} item \"{rest}\"";
                    if (!item.IsEnabled) return rest + " is disabled";
                    act = mode != null ? () => AndroidHost.ClickActionItem(item) : () => AndroidHost.SelectOptionsItem(item);
                    return null;
                case "swipe":
                    if (rest != "left" && rest != "right") return "swipe left|right";
                    act = () => AndroidHost.Swipe(rest == "left");
                    return null;
                case "refresh":
                    var refresh = rest == "" ? Touchable().OfType<SwipeRefreshLayout>().FirstOrDefault() : Find(Touchable(), rest) as SwipeRefreshLayout;
                    if (refresh == null) return rest == "" ? "nothing to pull to refresh" : rest + " is not a swipe-refresh layout";
                    act = refresh.PerformRefresh;
                    return null;
                case "link":
                    if (Find(Touchable(), first) is not WebView web) return first + " is not a web view on the screen";
                    var links = Links(web).ToList();
                    var link = Match(links, l => l.Id, l => l.Text, tail);
                    if (link.Href == null) link = links.FirstOrDefault(l => l.Href == tail);
                    if (link.Href == null) return $"no link \"{tail}\" on the page";
                    var url = System.Uri.TryCreate(web.Url, UriKind.Absolute, out var baseUri) ? new System.Uri(baseUri, link.Href).AbsoluteUri : link.Href;
                    act = () => web.Navigate(url);
                    return null;
                case "back":
                    act = AndroidHost.PressBack;
                    return null;
                case "up":
                    act = () => AndroidHost.PressUp();
                    return null;
                case "open":
                    var path = Path.GetFullPath(rest == "" ? "." : rest);
                    if (!File.Exists(path)) return "no file " + path;
                    act = () => AndroidHost.Launch(new Intent(Intent.ActionView, Android.Net.Uri.FromFile(new Java.IO.File(path))));
                    return null;
                default:
                    return $"unknown command \"{verb}\" ({Commands})";
            }
        }

        static string NoView(string key) => $"no view \"{key}\" on the screen";

        // Input goes to the top dialog while one is shown, else to the current activity.
        static IEnumerable<View> Touchable()
        {
            var dialog = AndroidHost.ShownDialogs.LastOrDefault(d => d.IsShowing);
            var root = dialog?.Window.DecorView ?? AndroidHost.CurrentActivity?.Window.DecorView;
            return root == null ? Enumerable.Empty<View>() : Shown(root);
        }

        static View Find(IEnumerable<View> views, string key) =>
            Match(views.ToList(), v => v.Id == View.NoId ? null : Name(v.Id), v => (v as TextView)?.Text, key);

        // By id name, then by text; exact first, then ignoring case.
        static T Match<T>(IList<T> items, Func<T, string> id, Func<T, string> text, string key)
        {
            foreach (var comparison in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
                foreach (var get in new[] { id, text })
                    foreach (var i in items)
                        if (string.Equals(get(i), key, comparison)) return i;
            return default;
        }

        // The visible children: a list's rows come from its adapter; a closed drawer hides all but the content.
        static IEnumerable<View> Children(View v)
        {
            if (v is not ViewGroup g || v is AdapterView) yield break;
            bool drawerClosed = g is DrawerLayout d && !DrawerGravities.Any(d.IsDrawerOpen);
            for (int i = 0; i < g.ChildCount; i++)
                if (g.GetChildAt(i) is { Visibility: ViewStates.Visible } c && !(drawerClosed && i > 0)) yield return c;
        }

        static IEnumerable<View> Shown(View v) => Children(v).SelectMany(c => Shown(c).Prepend(c));

        static IAdapter AdapterOf(AdapterView list) =>
            list is AdapterView<IListAdapter> l ? l.Adapter : list is AdapterView<ISpinnerAdapter> s ? s.Adapter : null;

        static View RowView(AdapterView list, int position) => AdapterOf(list)?.GetView(position, null, list);

        static IEnumerable<IMenuItem> Items(IMenu menu)
        {
            for (int i = 0; menu != null && i < menu.Size(); i++)
            {
                var item = menu.GetItem(i);
                if (!item.IsVisible) continue;
                yield return item;
                if (item.HasSubMenu) foreach (var sub in Items(item.SubMenu)) yield return sub;
            }
        }

        static string Name(int id)
        {
            if (id == 0 || id == View.NoId) return "-";
            try { return Android.App.Application.Context.Resources.GetResourceEntryName(id); }
            catch (Exception) { return "0x" + id.ToString("x"); }
        }

        static IEnumerable<(string Id, string Text, string Href)> Links(WebView web) =>
            Regex.Matches(web.Html ?? "", @"<a\b([^>]*)>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline)
                .Select(m => (HtmlAttr(m.Groups[1].Value, "id"), WebUtility.HtmlDecode(Regex.Replace(m.Groups[2].Value, "<[^>]*>", "").Trim()), HtmlAttr(m.Groups[1].Value, "href")))
                .Where(l => l.Item3 != null);

        static string HtmlAttr(string attrs, string name) =>
            Regex.Match(attrs, @"(?<![-\w])" + name + @"\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase) is { Success: true } m ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;

        // ---- The printed screen ----

        string Print()
        {
            var sb = new StringBuilder();
            if (_busy) sb.AppendLine($"(still busy after {IdleTimeout.TotalSeconds:0} s)");
            var a = AndroidHost.CurrentActivity;
            if (a == null) sb.AppendLine("(the app was closed: no activity left)");
            else
            {
                sb.AppendLine($"== {a.ActionBar.Title} ({a.GetType().FullName}){(a.ActionBar.DisplayHomeAsUpEnabled ? " [up]" : "")} ==");
                Tree(sb, a.Window.DecorView, 0);
                var mode = AndroidHost.CurrentActionMode;
                var menu = mode != null ? mode.Menu : AndroidHost.OptionsMenu;
                if (mode != null) sb.AppendLine($"action mode \"{Esc(mode.Title)}\":");
                else if (Items(menu).Any()) sb.AppendLine("menu:");
                MenuLines(sb, menu, 1);
            }
            foreach (var d in AndroidHost.ShownDialogs.Where(d => d.IsShowing))
            {
                sb.AppendLine(d.Title == null ? "dialog:" : $"dialog \"{Esc(d.Title)}\":");
                Tree(sb, d.Window.DecorView, 1);
            }
            var toasts = AndroidHost.Toasts;
            var intents = AndroidHost.OutsideIntents;
            var crashes = AndroidHost.Crashes;
            _toastTo = toasts.Count; _intentTo = intents.Count; _crashTo = crashes.Count;
            foreach (var t in toasts.Skip(_toastFrom)) sb.AppendLine("toast: " + Esc(t));
            foreach (var i in intents.Skip(_intentFrom)) sb.AppendLine("intent: " + i);
            foreach (var e in crashes.Skip(_crashFrom)) sb.AppendLine($"crash: {e.GetType().FullName}: {Esc(e.Message)}");
            return sb.ToString();
        }

        // Each visible view, indented by depth: "<id|-> <Type>[ details]". Containers without an id are not printed.
        static void Tree(StringBuilder sb, View parent, int depth)
        {
            foreach (var v in Children(parent))
            {
                var detail = Detail(v);
                bool show = v.Id != View.NoId || v is not ViewGroup || detail.Length > 0;
                if (show) Line(sb, depth, Name(v.Id) + " " + v.GetType().Name + detail);
                int d = show ? depth + 1 : depth;
                if (v is AdapterView list)
                    for (int i = 0; i < list.Count; i++) Line(sb, d, $"[{i}] {RowText(list, i)}");
                if (v is WebView web)
                    foreach (var l in Links(web)) Line(sb, d, $"link {l.Id ?? "-"} \"{Esc(l.Text)}\" -> {l.Href}");
                Tree(sb, v, d);
            }
        }

        static string Detail(View v)
        {
            var s = new StringBuilder();
            if (v is TextView t)
            {
                s.Append(" \"").Append(Esc(t.Text)).Append('"');
                if (t.Text.Length == 0 && t.Hint != null) s.Append(" hint=\"").Append(Esc(t.Hint)).Append('"');
                if (t is CompoundButton c) s.Append(" checked=").Append(c.Checked ? "true" : "false");
            }
            if (v is Toolbar { Title: { } title }) s.Append(" \"").Append(Esc(title)).Append('"');
            if (v is WebView web) s.Append(" url=").Append(web.Url ?? "-").Append(" title=\"").Append(Esc(web.Title)).Append('"');
            if (v is SwipeRefreshLayout { Refreshing: true }) s.Append(" refreshing=true");
            if (v is Spinner sp) s.Append(" selected=").Append(sp.SelectedItemPosition);
            if (v is AdapterView list) s.Append(" rows=").Append(list.Count);
            if (!v.Enabled) s.Append(" enabled=false");
            return s.ToString();
        }

        // A row's visible texts joined by " | "; check marks as [x] / [ ].
        static string RowText(AdapterView list, int position)
        {
            View row;
            try { row = RowView(list, position); }
            catch (Exception e) { return $"(row failed: {e.GetType().FullName}: {Esc(e.Message)})"; }
            if (row == null || row.Visibility != ViewStates.Visible) return "";
            return string.Join(" | ", Shown(row).Prepend(row).OfType<TextView>()
                .Where(t => t is CompoundButton || t.Text.Length > 0)
                .Select(t => t is CompoundButton c ? (c.Checked ? "[x]" : "[ ]") + (t.Text.Length > 0 ? " " + Esc(t.Text) : "") : Esc(t.Text)));
        }

        static void MenuLines(StringBuilder sb, IMenu menu, int depth)
        {
            for (int i = 0; menu != null && i < menu.Size(); i++)
            {
                var item = menu.GetItem(i);
                if (!item.IsVisible) continue;
                Line(sb, depth, $"{Name(item.ItemId)} \"{Esc(item.Title)}\"{(item.IsCheckable ? " checked=" + (item.IsChecked ? "true" : "false") : "")}{(item.IsEnabled ? "" : " enabled=false")}");
                if (item.HasSubMenu) MenuLines(sb, item.SubMenu, depth + 1);
            }
        }

        static void Line(StringBuilder sb, int depth, string text) => sb.Append(' ', depth * 2).AppendLine(text);

        // One line per value: newlines as \n, icon-font glyphs (private use area) as \uXXXX.
        static string Esc(string s) =>
            s == null ? "" : Regex.Replace(s.Replace("\r", "").Replace("\n", "\\n"), @"[\uE000-\uF8FF]", m => "\\u" + ((int)m.Value[0]).ToString("x4"));
    }
}
