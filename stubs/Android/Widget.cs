// Stand-in for Mono.Android (Android.Widget, Android.Webkit), the Xamarin support libraries v4/v7
// (Android.Support.V4.Widget, Android.Support.V7.Widget) and Refractored.FabAndroid (com.refractored.fab).
// Widgets hold their state; the WebView fetches pages over HTTP with the CookieManager's cookies and passes each
// load through its WebViewClient as Android does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.Widget
{
    public class TextView : View
    {
        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
            public bool Handled { get; set; }
        }

        string _text = "";

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public TextView(Context context) : this(context, null) { }
        public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : this(context, attrs, defStyleAttr, 0) { }

        public TextView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs)
        {
            _text = Res(attrs, "text") ?? "";
            Hint = Res(attrs, "hint");
        }

        public string Text
        {
            get => _text;
            set
            {
                var old = _text;
                _text = value ?? "";
                // Fires only when the stored text actually differs, so setting the same text
                // raises nothing; Android notifies its text watchers on every SetText, even with
                // equal text.
                if (old != _text) TextChanged?.Invoke(this, new TextChangedEventArgs(_text, 0, old.Length, _text.Length));
            }
        }

        public void SetText(int resid) => Text = Context.GetString(resid);
        public string Hint { get; set; }
        /// <summary>
        /// Starts as opaque black whatever the theme; Android takes the starting color from the
        /// theme's text appearance.
        /// </summary>
        public int CurrentTextColor { get; private set; } = unchecked((int)0xFF000000);
        public Typeface Typeface { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public bool HorizontallyScrolling { get; private set; }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();
        /// <summary>
        /// A null typeface stays null whatever the style; Android substitutes the default typeface
        /// in the requested style when that style is not normal.
        /// </summary>
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = tf == null ? null : new Typeface(tf.Asset, style);
        public void SetMaxLines(int maxlines) => MaxLines = maxlines;
        public void SetHorizontallyScrolling(bool whether) => HorizontallyScrolling = whether;

        // The keyboard's action key (Done, Go ...) pressed in this field.
        public void OnEditorAction(ImeAction actionCode) => EditorAction?.Invoke(this, new EditorActionEventArgs(true, actionCode, null));
    }

    public class EditText : TextView
    {
        public EditText(Context context) : this(context, null) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Background ??= new Drawable(); }
    }

    public class Button : TextView
    {
        public Button(Context context) : this(context, null) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CompoundButton : Button
    {
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }

        bool _checked;
        public CompoundButton(Context context) : this(context, null) { }
        public CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { _checked = Res(attrs, "checked") == "true"; }

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public void Toggle() => Checked = !Checked;

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : this(context, null) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : this(context, null) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : this(context, null) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : this(context, null) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { ImageResource = AppResources.RefId(Attr(attrs, "src")); }
        public int ImageResource { get; private set; }
        public Drawable Drawable { get; private set; }
        /// <summary>
        /// SetImageResource leaves Drawable unchanged and SetImageDrawable leaves ImageResource
        /// unchanged; on Android, Drawable reflects whichever of the two was set last.
        /// </summary>
        public void SetImageResource(int resId) => ImageResource = resId;
        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : this(context, null) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : this(context, null) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { Indeterminate = Res(attrs, "indeterminate") != "false"; }
        public bool Indeterminate { get; set; }
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
    }

    public class Space : View
    {
        public Space(Context context) : this(context, null) { }
        public Space(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        protected LinearLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public LinearLayout(Context context) : this(context, null) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class FrameLayout : ViewGroup
    {
        protected FrameLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public FrameLayout(Context context) : this(context, null) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : this(context, null) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : this(context, null) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : this(context, null) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        bool HasStableIds { get; }
        int ViewTypeCount { get; }
        int GetItemViewType(int position);
        bool IsEmpty { get; }
        void RegisterDataSetObserver(DataSetObserver observer);
        void UnregisterDataSetObserver(DataSetObserver observer);
    }

    public interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();
        bool IsEnabled(int position);
    }

    public interface ISpinnerAdapter : IAdapter
    {
        View GetDropDownView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        readonly List<DataSetObserver> _observers = new List<DataSetObserver>();
        protected BaseAdapter() { }
        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual bool HasStableIds => false;
        public virtual int ViewTypeCount => 1;
        public virtual int GetItemViewType(int position) => 0;
        public virtual bool IsEmpty => Count == 0;
        public virtual bool AreAllItemsEnabled() => true;
        public virtual bool IsEnabled(int position) => true;
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public virtual void RegisterDataSetObserver(DataSetObserver observer) => _observers.Add(observer);
        public virtual void UnregisterDataSetObserver(DataSetObserver observer) => _observers.Remove(observer);
        public virtual void NotifyDataSetChanged() { foreach (var o in _observers.ToArray()) o.OnChanged(); }
        public virtual void NotifyDataSetInvalidated() { foreach (var o in _observers.ToArray()) o.OnInvalidated(); }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    public abstract class AdapterView : ViewGroup
    {
        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }

        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal abstract IAdapter RawAdapter { get; }
        public int Count => RawAdapter?.Count ?? 0;
        public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter?.GetItem(position);
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }

        // Host hook: a long press on a row.
        public bool PerformItemLongClick(View view, int position, long id)
        {
            if (ItemLongClick == null) return false;
            var e = new ItemLongClickEventArgs(true, this, view, position, id);
            ItemLongClick(this, e);
            return e.Handled;
        }

        protected void OnItemSelected(View view, int position, long id) => ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, id));
    }

    public abstract class AdapterView<T> : AdapterView where T : class, IAdapter
    {
        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public virtual T Adapter { get; set; }
        internal override IAdapter RawAdapter => Adapter;
    }

    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ListView : AbsListView
    {
        protected ListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public ListView(Context context) : this(context, null) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int DividerHeight { get; set; }
    }

    public class Spinner : AdapterView<ISpinnerAdapter>
    {
        public Spinner(Context context) : this(context, null) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        /// <summary>
        /// Starts at -1 and stays there when an adapter is set; Android selects position 0 as soon
        /// as an adapter with items is attached.
        /// </summary>
        public int SelectedItemPosition { get; private set; } = -1;
        public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 ? GetItemAtPosition(SelectedItemPosition) : null;

        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition) return;
            SelectedItemPosition = position;
            // Raises ItemSelected at once with a null view; Android delivers the selection
            // callback after layout and passes the selected row's view.
            OnItemSelected(null, position, Adapter?.GetItemId(position) ?? position);
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { Text = text, Duration = duration };
        public static Toast MakeText(Context context, int resId, ToastLength duration) => MakeText(context, context.GetString(resId), duration);
        public string Text { get; private set; }
        public ToastLength Duration { get; private set; }
        /// <summary>
        /// Only records the text in AndroidHost.ToastTexts; Android shows it on screen for the
        /// chosen duration.
        /// </summary>
        public void Show() { lock (AndroidHost.Sync) AndroidHost.ToastTexts.Add(Text); }
    }
}

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup
    {
        readonly HashSet<int> _open = new HashSet<int>();
        public DrawerLayout(Context context) : this(context, null) { }
        public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool IsDrawerOpen(int drawerGravity) => _open.Contains(drawerGravity);
        /// <summary>
        /// Records the gravity value alone, so IsDrawerOpen matches exactly the same number;
        /// Android looks for a drawer child with that gravity, resolves Start and End by layout
        /// direction, and throws when none is found.
        /// </summary>
        public void OpenDrawer(int gravity) => _open.Add(gravity);
        public void CloseDrawer(int gravity) => _open.Remove(gravity);
        public void CloseDrawers() => _open.Clear();
    }

    public class SwipeRefreshLayout : ViewGroup
    {
        protected SwipeRefreshLayout(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public SwipeRefreshLayout(Context context) : this(context, null) { }
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool Refreshing { get; set; }
        public event EventHandler Refresh;

        // Host hook: the user pulls the content down.
        public void PerformRefresh()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : this(context, null) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { Title = AppResources.ResolveString((attrs as XmlAttributeSet)?.Local("title")); }
        public string Title { get; set; }
    }

    public class CardView : FrameLayout
    {
        public CardView(Context context) : this(context, null) { }
        public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class SwitchCompat : CompoundButton
    {
        public SwitchCompat(Context context) : this(context, null) { }
        public SwitchCompat(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace com.refractored.fab
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : this(context, null) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Refractored.FloatingActionButton
{
    public class FloatingActionButton : global::com.refractored.fab.FloatingActionButton
    {
        public FloatingActionButton(Context context) : this(context, null) { }
        public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Refractored.FabAndroid { internal static class NamespaceMarker { } }

namespace Android.Webkit
{
    public enum ClientError
    {
        Unknown = -1, HostLookup = -2, UnsupportedAuthScheme = -3, Authentication = -4, ProxyAuthentication = -5, Connect = -6,
        Io = -7, Timeout = -8, RedirectLoop = -9, UnsupportedScheme = -10, FailedSslHandshake = -11, BadUrl = -12, File = -13,
        FileNotFound = -14, TooManyRequests = -15
    }

    public interface IWebResourceRequest
    {
        Net.Uri Url { get; }
        string Method { get; }
        IDictionary<string, string> RequestHeaders { get; }
        bool IsForMainFrame { get; }
        bool IsRedirect { get; }
    }

    internal sealed class WebResourceRequest : IWebResourceRequest
    {
        public WebResourceRequest(string url, string method, bool redirect) { Url = Net.Uri.Parse(url); Method = method; IsRedirect = redirect; }
        public Net.Uri Url { get; }
        public string Method { get; }
        public IDictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();
        public bool IsForMainFrame => true;
        public bool IsRedirect { get; }
    }

    public class WebResourceResponse : Java.Lang.Object
    {
        public WebResourceResponse(string mimeType, string encoding, Stream data) { MimeType = mimeType; Encoding = encoding; Data = data; }
        public string MimeType { get; }
        public string Encoding { get; }
        public Stream Data { get; }
    }

    public class WebSettings : Java.Lang.Object
    {
        /// <summary>
        /// Stored only; no page script is ever run here, whatever this says.
        /// </summary>
        public bool JavaScriptEnabled { get; set; }
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 6.0; MAM device) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/52.0 Mobile Safari/537.36";
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request) => ShouldInterceptRequest(view, request.Url.ToString());
        [Obsolete("deprecated")]
        public virtual WebResourceResponse ShouldInterceptRequest(WebView view, string url) => null;
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
    }

    // The WebView's cookie jar, per host and path.
    public class CookieManager : Java.Lang.Object
    {
        CookieContainer _jar = new CookieContainer();
        bool _accept = true;
        public static CookieManager Instance { get; } = new CookieManager();
        public void SetAcceptCookie(bool accept) => _accept = accept;
        public bool AcceptCookie() => _accept;

        public string GetCookie(string url)
        {
            if (!System.Uri.TryCreate(url, UriKind.Absolute, out var uri)) return null;
            lock (this) return _jar.GetCookieHeader(uri) is { Length: > 0 } header ? header : null;
        }

        public void SetCookie(string url, string value)
        {
            if (!_accept || !System.Uri.TryCreate(url, UriKind.Absolute, out var uri)) return;
            lock (this)
                try { _jar.SetCookies(uri, value); }
                catch (CookieException) { }
        }

        public bool HasCookies() { lock (this) return _jar.Count > 0; }
        public void RemoveAllCookie() { lock (this) _jar = new CookieContainer(); }
        /// <summary>
        /// Does nothing, since the jar lives only in memory; Android writes its cookies to
        /// persistent storage here.
        /// </summary>
        public void Flush() { }
    }

    public class WebView : View
    {
        static readonly HttpClient Http = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseCookies = false }) { Timeout = TimeSpan.FromSeconds(30) };
        WebViewClient _client = new WebViewClient();
        int _generation;
        readonly List<string> _history = new List<string>();

        public WebView(Context context) : this(context, null) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public string Title { get; private set; }
        public int Progress { get; private set; }
        public string Html { get; private set; }
        public WebViewClient WebViewClient => _client;
        public void SetWebViewClient(WebViewClient client) => _client = client ?? new WebViewClient();

        public void LoadUrl(string url) => Start(url, null);
        public void PostUrl(string url, byte[] postData) => Start(url, postData);
        public void Reload() { if (Url != null) Start(Url, null); }
        public void StopLoading() => _generation++;
        public bool CanGoBack() => _history.Count > 1;

        public void GoBack()
        {
            if (!CanGoBack()) return;
            // Drops the current entry and the one before it, then loads that URL afresh with GET,
            // which adds it back once the load succeeds; Android moves within its back-forward
            // list instead.
            _history.RemoveAt(_history.Count - 1);
            var url = _history[^1];
            _history.RemoveAt(_history.Count - 1);
            LoadUrl(url);
        }

        // Host hook: a navigation started by the page itself (the user taps a link); the client may take it over.
        public void Navigate(string url) => Looper.MainLooper.Invoke(() =>
        {
            if (!_client.ShouldOverrideUrlLoading(this, new WebResourceRequest(url, "GET", false))) LoadUrl(url);
        });

        void Start(string url, byte[] post)
        {
            int generation = ++_generation;
            Url = url;
            Progress = 10;
            AndroidHost.BeginWork();
            Task.Run(async () =>
            {
                try { await Load(generation, url, post); }
                catch (Exception e) { AndroidHost.ReportCrash(e); }
                finally { AndroidHost.EndWork(); }
            });
        }

        async Task Load(int generation, string url, byte[] post)
        {
            var client = _client;
            Looper.MainLooper.Post(() => { if (generation == _generation) client.OnPageStarted(this, url, null); });
            for (int hops = 0; ; hops++)
            {
                string html = null, description = null;
                ClientError? error = null;
                // Only the page's own URL passes through ShouldInterceptRequest, and no images,
                // scripts or other subresources are fetched; Android asks about every resource the
                // page loads.
                var intercepted = client.ShouldInterceptRequest(this, new WebResourceRequest(url, post == null ? "GET" : "POST", hops > 0));
                // Reads the data as UTF-8 unless a byte order mark says otherwise, ignoring
                // Encoding and MimeType; Android decodes it with the encoding given.
                if (intercepted != null) html = intercepted.Data == null ? "" : await new StreamReader(intercepted.Data).ReadToEndAsync();
                else if (!System.Uri.TryCreate(url, UriKind.Absolute, out var uri)) error = ClientError.BadUrl;
                else if (uri.Scheme == "about") html = "";
                else if (uri.Scheme != "http" && uri.Scheme != "https") error = ClientError.UnsupportedScheme;
                else
                {
                    try
                    {
                        using var request = new HttpRequestMessage(post == null ? HttpMethod.Get : HttpMethod.Post, uri);
                        request.Headers.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
                        if (CookieManager.Instance.GetCookie(url) is { } cookie) request.Headers.TryAddWithoutValidation("Cookie", cookie);
                        if (post != null)
                        {
                            request.Content = new ByteArrayContent(post);
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                        }
                        using var response = await Http.SendAsync(request);
                        if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
                            foreach (var c in setCookies) CookieManager.Instance.SetCookie(url, c);
                        if ((int)response.StatusCode is >= 300 and < 400 && response.Headers.Location != null)
                        {
                            var target = new System.Uri(uri, response.Headers.Location).AbsoluteUri;
                            if (hops < 20)
                            {
                                bool handled = false;
                                Looper.MainLooper.Invoke(() => handled = generation != _generation || client.ShouldOverrideUrlLoading(this, new WebResourceRequest(target, "GET", true)));
                                if (handled) return;
                                url = target;
                                post = null;
                                continue;
                            }
                            error = ClientError.RedirectLoop;
                        }
                        else html = await response.Content.ReadAsStringAsync();
                    }
                    catch (Exception e)
                    {
                        description = e.Message;
                        error = e switch
                        {
                            TaskCanceledException => ClientError.Timeout,
                            HttpRequestException h => h.HttpRequestError switch
                            {
                                HttpRequestError.NameResolutionError => ClientError.HostLookup,
                                HttpRequestError.SecureConnectionError => ClientError.FailedSslHandshake,
                                HttpRequestError.ConnectionError => ClientError.Connect,
                                _ => ClientError.Io
                            },
                            _ => ClientError.Unknown
                        };
                    }
                }
                var finalUrl = url;
                Looper.MainLooper.Post(() =>
                {
                    if (generation != _generation) return;
                    Url = finalUrl;
                    Progress = 100;
                    Html = html;
                    if (error != null) client.OnReceivedError(this, error.Value, description ?? error.ToString(), finalUrl);
                    else
                    {
                        Title = Regex.Match(html, "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline) is { Success: true } m
                            ? WebUtility.HtmlDecode(m.Groups[1].Value.Trim()) : finalUrl;
                        if (_history.Count == 0 || _history[^1] != finalUrl) _history.Add(finalUrl);
                    }
                    client.OnPageFinished(this, finalUrl);
                });
                return;
            }
        }
    }
}
