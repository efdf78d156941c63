// Stand-in for Mono.Android: Android.Views (+ .Animations, .InputMethods) and Android.Text. Views are plain objects
// holding their state; LayoutInflater builds them from the app's Resources/layout/*.xml and MenuInflater builds
// menus from Resources/menu/*.xml.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views.Animations;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public interface IViewParent
    {
        IViewParent Parent { get; }
    }

    public class View : Java.Lang.Object
    {
        public const int NoId = -1;
        internal const string AndroidNs = "http://schemas.android.com/apk/res/android";

        public interface IOnClickListener
        {
            void OnClick(View v);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        IOnClickListener _clickListener;
        Dictionary<int, Java.Lang.Object> _keyedTags;

        protected View(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public View(Context context) : this(context, null) { }

        // Reads the common android: attributes of a layout element.
        public View(Context context, IAttributeSet attrs)
        {
            Context = context;
            if (attrs == null) return;
            Id = AppResources.RefId(Attr(attrs, "id")) is var id && id != 0 ? id : NoId;
            Visibility = Attr(attrs, "visibility") switch { "invisible" => ViewStates.Invisible, "gone" => ViewStates.Gone, _ => ViewStates.Visible };
            if (bool.TryParse(Res(attrs, "enabled"), out var enabled)) Enabled = enabled;
            if (Res(attrs, "tag") is { } tag) Tag = tag;
            if (Attr(attrs, "background") is { } bg)
                Background = bg.StartsWith("#") || bg.Contains("color/") ? new ColorDrawable(AppResources.ResolveColor(bg)) : new Drawable();
            LayoutParameters = new ViewGroup.LayoutParams(Size(Attr(attrs, "layout_width")), Size(Attr(attrs, "layout_height")));
        }

        internal static string Attr(IAttributeSet attrs, string name) => attrs?.GetAttributeValue(AndroidNs, name);
        internal static string Res(IAttributeSet attrs, string name) => AppResources.ResolveString(Attr(attrs, name));

        static int Size(string v) => v switch
        {
            null or "wrap_content" => ViewGroup.LayoutParams.WrapContent,
            "match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
            _ => int.TryParse(new string(v.TakeWhile(char.IsDigit).ToArray()), out var n) ? n : ViewGroup.LayoutParams.WrapContent
        };

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public Java.Lang.Object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public Drawable Background { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Animation Animation { get; private set; }
        public bool IsFocused { get; private set; }
        /// <summary>
        /// Measured sizes are always 0 in this stub, and Measure and RequestLayout below do
        /// nothing, so no layout pass ever runs. On a device, these hold the results of the last
        /// measure pass.
        /// </summary>
        public int MeasuredWidth => 0;
        public int MeasuredHeight => 0;

        // Visible itself and every parent up to the window.
        public bool IsShown => Visibility == ViewStates.Visible && (Parent is not View p || p.IsShown);

        public event EventHandler Click;
        public event EventHandler<LongClickEventArgs> LongClick;

        public void SetTag(int key, Java.Lang.Object tag) => (_keyedTags ??= new Dictionary<int, Java.Lang.Object>())[key] = tag;
        public Java.Lang.Object GetTag(int key) => _keyedTags != null && _keyedTags.TryGetValue(key, out var t) ? t : null;
        public void SetOnClickListener(IOnClickListener l) => _clickListener = l;

        /// <summary>
        /// The listener and the Click event are kept apart here, and both run on one click. In
        /// Xamarin.Android, subscribing to Click sets the view's single click listener, so a later
        /// SetOnClickListener replaces the Click handlers, and the reverse also holds.
        /// </summary>
        public virtual bool PerformClick()
        {
            bool handled = _clickListener != null || Click != null;
            _clickListener?.OnClick(this);
            Click?.Invoke(this, EventArgs.Empty);
            return handled;
        }

        public virtual bool PerformLongClick()
        {
            if (LongClick == null) return false;
            var e = new LongClickEventArgs(true);
            LongClick(this, e);
            return e.Handled;
        }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void StartAnimation(Animation animation) => Animation = animation;
        public void ClearAnimation() => Animation = null;
        /// <summary>
        /// In this stub focus is granted to any view and is never taken from the previously focused
        /// one, so several views can report IsFocused at once. Android grants focus only to
        /// focusable views and moves it from one view to another.
        /// </summary>
        public bool RequestFocus() => IsFocused = true;
        public void ClearFocus() => IsFocused = false;
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { }
        public void RequestLayout() { }
        public bool Post(Action action) => Looper.MainLooper.Post(action);

        public View FindViewById(int id) => FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => FindViewTraversal(id) as T;
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        protected virtual void OnFinishInflate() { }
        internal void FinishInflate() => OnFinishInflate();
    }

    public class ViewGroup : View, IViewParent
    {
        readonly List<View> _children = new List<View>();

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

        protected ViewGroup(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public ViewGroup(Context context) : this(context, null) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ChildCount => _children.Count;
        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;
        public int IndexOfChild(View child) => _children.IndexOf(child);
        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, ViewGroup.LayoutParams @params) { child.LayoutParameters = @params; AddView(child, -1); }

        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null) throw new Java.Lang.RuntimeException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.Parent = this;
            if (index < 0 || index > _children.Count) _children.Add(child); else _children.Insert(index, child);
        }

        public virtual void RemoveView(View view)
        {
            if (_children.Remove(view)) view.Parent = null;
        }

        public virtual void RemoveViewAt(int index) => RemoveView(_children[index]);

        public virtual void RemoveAllViews()
        {
            foreach (var c in _children) c.Parent = null;
            _children.Clear();
        }

        internal override View FindViewTraversal(int id) =>
            Id == id ? this : _children.Select(c => c.FindViewTraversal(id)).FirstOrDefault(v => v != null);
    }

    // The window of an activity or dialog; DecorView (android:id/content) holds the content view.
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            Context = context;
            // Here DecorView is the content FrameLayout itself, carrying android:id/content. On
            // Android, the decor view is an outer frame that contains the content frame, so views
            // found under DecorView differ.
            DecorView = new Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
        }

        public Context Context { get; }
        public View DecorView { get; }
        internal ViewGroup ContentParent => (ViewGroup)DecorView;
        public View FindViewById(int id) => DecorView.FindViewById(id);
        public void SetLayout(int width, int height) => DecorView.LayoutParameters = new ViewGroup.LayoutParams(width, height);

        internal void SetContent(View view)
        {
            ContentParent.RemoveAllViews();
            if (view != null) ContentParent.AddView(view);
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        // Called first for every element with its tag, the inflater's Context and the element's attributes;
        // a null result lets the inflater create the view itself.
        public interface IFactory
        {
            View OnCreateView(string name, Context context, IAttributeSet attrs);
        }

        static readonly ConditionalWeakTable<Context, LayoutInflater> Inflaters = new ConditionalWeakTable<Context, LayoutInflater>();
        static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();

        protected LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public IFactory Factory { get; set; }

        public static LayoutInflater From(Context context) => Inflaters.GetValue(context, c => new LayoutInflater(c));
        public virtual LayoutInflater CloneInContext(Context newContext) => new LayoutInflater(newContext) { Factory = Factory };

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var xml = AppResources.Xml(resource, "layout");
            if (xml.Name.LocalName == "merge")
            {
                if (root == null || !attachToRoot) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                InflateChildren(xml, root);
                return root;
            }
            var view = Build(xml);
            if (root == null || !attachToRoot) return view;
            root.AddView(view);
            return root;
        }

        View Build(XElement e)
        {
            var view = CreateViewFromTag(e);
            if (view is ViewGroup group) InflateChildren(e, group);
            view.FinishInflate();
            return view;
        }

        void InflateChildren(XElement parent, ViewGroup group)
        {
            foreach (var e in parent.Elements())
            {
                // A requestFocus element is skipped here. Android's inflater gives focus to the
                // enclosing view instead.
                if (e.Name.LocalName == "requestFocus") continue;
                if (e.Name.LocalName != "include") { group.AddView(Build(e)); continue; }
                int count = group.ChildCount;
                Inflate(AppResources.RefId((string)e.Attribute("layout")), group, true);
                if (group.ChildCount != count + 1) continue;
                var included = group.GetChildAt(count);
                var attrs = new XmlAttributeSet(e);
                if (AppResources.RefId(View.Attr(attrs, "id")) is var id && id != 0) included.Id = id;
                // Only id and visibility on an include element are applied to the included view in
                // this stub. Android also applies the include's layout_width, layout_height and
                // other layout_ attributes.
                if (View.Attr(attrs, "visibility") is { } vis) included.Visibility = vis == "gone" ? ViewStates.Gone : vis == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
            }
        }

        View CreateViewFromTag(XElement e)
        {
            var name = e.Name.LocalName == "view" ? (string)e.Attribute("class") : e.Name.LocalName;
            var attrs = new XmlAttributeSet(e);
            try
            {
                return Factory?.OnCreateView(name, Context, attrs) ?? CreateView(name, null, attrs);
            }
            catch (InflateException) { throw; }
            catch (Exception ex) { throw new InflateException("Binary XML file: Error inflating class " + name, ex); }
        }

        // Creates a view the Android inflater knows: framework short names (TextView, LinearLayout, WebView ...),
        // Java class names (android.support.v7.widget.Toolbar, com.refractored.fab.FloatingActionButton) or full
        // .NET type names, through the type's (Context, IAttributeSet) constructor.
        public View CreateView(string name, string prefix, IAttributeSet attrs)
        {
            var type = FindViewType((prefix ?? "") + name) ?? throw new InflateException("Binary XML file: Error inflating class " + name);
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) })
                ?? throw new InflateException("Binary XML file: " + type.FullName + " has no (Context, IAttributeSet) constructor");
            return (View)ctor.Invoke(BindingFlags.DoNotWrapExceptions, null, new object[] { Context, attrs }, null);
        }

        static Type FindViewType(string name)
        {
            lock (Types) if (Types.TryGetValue(name, out var known)) return known;
            string[] candidates;
            if (name.Contains('.'))
            {
                var parts = name.Split('.');
                for (int i = 0; i < parts.Length - 1; i++) parts[i] = char.ToUpperInvariant(parts[i][0]) + parts[i].Substring(1);
                candidates = new[] { name, string.Join(".", parts) };
            }
            else candidates = new[] { "Android.Widget." + name, "Android.Views." + name, "Android.Webkit." + name };
            var type = candidates.Select(c => typeof(View).Assembly.GetType(c)).FirstOrDefault(t => t != null)
                ?? (name.Contains('.') ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null) : null);
            if (type == null || !typeof(View).IsAssignableFrom(type)) return null;
            lock (Types) Types[name] = type;
            return type;
        }
    }

    [Flags]
    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }

    public interface IMenuItem
    {
        int ItemId { get; }
        int GroupId { get; }
        int Order { get; }
        string Title { get; }
        bool IsVisible { get; }
        bool IsEnabled { get; }
        bool IsCheckable { get; }
        bool IsChecked { get; }
        bool HasSubMenu { get; }
        ISubMenu SubMenu { get; }
        ShowAsAction ShowAsActionFlags { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetCheckable(bool checkable);
        IMenuItem SetChecked(bool @checked);
        void SetShowAsAction(ShowAsAction actionEnum);
    }

    public interface IMenu
    {
        IMenuItem Add(string title);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        ISubMenu AddSubMenu(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
        void RemoveItem(int id);
        bool HasVisibleItems();
    }

    public interface ISubMenu : IMenu
    {
        IMenuItem Item { get; }
    }

    internal sealed class Menu : Java.Lang.Object, ISubMenu
    {
        readonly List<MenuItem> _items = new List<MenuItem>();
        internal Menu(Context context, MenuItem owner = null) { Context = context; this.Item = owner; }
        internal Context Context { get; }
        public IMenuItem Item { get; }

        internal sealed class MenuItem : Java.Lang.Object, IMenuItem
        {
            internal MenuItem(int groupId, int itemId, int order, string title)
            {
                GroupId = groupId; ItemId = itemId; Order = order; Title = title;
            }

            public int ItemId { get; }
            public int GroupId { get; }
            public int Order { get; }
            public string Title { get; private set; }
            public bool IsVisible { get; private set; } = true;
            public bool IsEnabled { get; private set; } = true;
            public bool IsCheckable { get; private set; }
            public bool IsChecked { get; private set; }
            public ISubMenu SubMenu { get; internal set; }
            public bool HasSubMenu => SubMenu != null;
            public ShowAsAction ShowAsActionFlags { get; private set; }
            public IMenuItem SetTitle(string title) { Title = title; return this; }
            public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
            public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
            public IMenuItem SetCheckable(bool checkable) { IsCheckable = checkable; return this; }
            public IMenuItem SetChecked(bool @checked) { IsChecked = @checked; return this; }
            public void SetShowAsAction(ShowAsAction actionEnum) => ShowAsActionFlags = actionEnum;
            public override string ToString() => Title;
        }

        public IMenuItem Add(string title) => Add(0, 0, 0, title);

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(groupId, itemId, order, title);
            int at = _items.FindIndex(i => i.Order > order);
            _items.Insert(at < 0 ? _items.Count : at, item);
            return item;
        }

        public ISubMenu AddSubMenu(int groupId, int itemId, int order, string title)
        {
            var item = (MenuItem)Add(groupId, itemId, order, title);
            var sub = new Menu(Context, item);
            item.SubMenu = sub;
            return sub;
        }

        public IMenuItem FindItem(int id) =>
            _items.FirstOrDefault(i => i.ItemId == id) ?? _items.Where(i => i.SubMenu != null).Select(i => i.SubMenu.FindItem(id)).FirstOrDefault(i => i != null);

        public IMenuItem GetItem(int index) => _items[index];
        public int Size() => _items.Count;
        public void Clear() => _items.Clear();
        public void RemoveItem(int id) => _items.RemoveAll(i => i.ItemId == id);
        public bool HasVisibleItems() => _items.Any(i => i.IsVisible);
    }

    public class MenuInflater : Java.Lang.Object
    {
        public MenuInflater(Context context) { }

        public void Inflate(int menuRes, IMenu menu) => Fill(AppResources.Xml(menuRes, "menu"), menu, 0, true, true);

        static void Fill(XElement parent, IMenu menu, int groupId, bool groupVisible, bool groupEnabled)
        {
            foreach (var e in parent.Elements())
            {
                var a = new XmlAttributeSet(e);
                bool Flag(string name, bool def) => bool.TryParse(View.Res(a, name), out var b) ? b : def;
                if (e.Name.LocalName == "group")
                {
                    Fill(e, menu, AppResources.RefId(View.Attr(a, "id")), Flag("visible", true), Flag("enabled", true));
                    continue;
                }
                if (e.Name.LocalName != "item") continue;
                int id = AppResources.RefId(View.Attr(a, "id"));
                int order = int.TryParse(View.Attr(a, "orderInCategory"), out var o) ? o : 0;
                var title = View.Res(a, "title");
                var subXml = e.Element("menu");
                IMenuItem item;
                if (subXml != null)
                {
                    var sub = menu.AddSubMenu(groupId, id, order, title);
                    Fill(subXml, sub, 0, true, true);
                    item = sub.Item;
                }
                else item = menu.Add(groupId, id, order, title);
                // In this stub an item's visible and enabled values are combined with its group's
                // using AND, so visible="true" on an item cannot show it inside a hidden group.
                // Android's MenuInflater uses the group's value only as the default when the item
                // sets none. The group's checkableBehavior is also ignored here.
                item.SetVisible(groupVisible && Flag("visible", true)).SetEnabled(groupEnabled && Flag("enabled", true))
                    .SetCheckable(Flag("checkable", false)).SetChecked(Flag("checked", false));
                var show = a.Local("showAsAction") ?? "";
                item.SetShowAsAction(show.Split('|').Aggregate(ShowAsAction.Never, (f, s) => f | s switch
                {
                    "ifRoom" => ShowAsAction.IfRoom, "always" => ShowAsAction.Always, "withText" => ShowAsAction.WithText,
                    "collapseActionView" => ShowAsAction.CollapseActionView, _ => ShowAsAction.Never
                }));
            }
        }
    }

    // A contextual action bar started by Activity.StartActionMode; its callback gets the menu and its clicks.
    public class ActionMode : Java.Lang.Object
    {
        public interface ICallback
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }

        readonly Activity _activity;
        bool _finished;

        internal ActionMode(Activity activity, ICallback callback)
        {
            _activity = activity;
            Callback = callback;
            Menu = new Menu(activity);
        }

        internal ICallback Callback { get; }
        public IMenu Menu { get; }
        public MenuInflater MenuInflater => new MenuInflater(_activity);
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public Java.Lang.Object Tag { get; set; }
        public void SetTitle(int resId) => Title = _activity.GetString(resId);
        public void Invalidate() => Callback.OnPrepareActionMode(this, Menu);

        public void Finish()
        {
            if (_finished) return;
            _finished = true;
            Callback.OnDestroyActionMode(this);
            if (_activity.CurrentActionMode == this) _activity.CurrentActionMode = null;
        }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public class MotionEvent : Java.Lang.Object
    {
        float _x, _y;
        /// <summary>
        /// metaState is dropped in this stub, and the event keeps only its times, action and
        /// position. Android's MotionEvent keeps the meta state as well.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, _x = x, _y = y };
        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        public MotionEventActions Action { get; private set; }
        public float GetX() => _x;
        public float GetY() => _y;
    }

    public enum Keycode { Back = 4, Enter = 66, Del = 67 }
    public enum KeyEventActions { Down = 0, Up = 1 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    // Turns touch events into taps, scrolls and flings for its listener.
    public class GestureDetector : Java.Lang.Object
    {
        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e) { }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }

        /// <summary>
        /// These fixed pixel thresholds stand in for the density-scaled touch slop and minimum
        /// fling velocity that Android reads from ViewConfiguration. The context argument of the
        /// constructor is ignored.
        /// </summary>
        const float TouchSlop = 8, MinFlingVelocity = 50;
        readonly IOnGestureListener _listener;
        MotionEvent _down, _last;

        public GestureDetector(Context context, IOnGestureListener listener) { _listener = listener; }

        public bool OnTouchEvent(MotionEvent e)
        {
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _down = _last = e;
                    return _listener.OnDown(e);
                case MotionEventActions.Move when _down != null:
                    var scrolled = _listener.OnScroll(_down, e, _last.GetX() - e.GetX(), _last.GetY() - e.GetY());
                    _last = e;
                    return scrolled;
                case MotionEventActions.Up when _down != null:
                    var down = _down;
                    _down = null;
                    float dx = e.GetX() - down.GetX(), dy = e.GetY() - down.GetY();
                    // Unlike Android's detector, this one has no timers: OnShowPress and
                    // OnLongPress are never called, and a tap is judged only by the final distance
                    // from the down point. The fling velocity is the average over the whole
                    // gesture rather than a tracked velocity. Worked example:
                    // AndroidHost.Swipe(true) goes from x 600 to x 100 in 120 ms, so dx is -500
                    // and vx = -500 / 0.12 ≈ -4167 px/s. That is well past 50, so OnFling is
                    // called.
                    if (Math.Abs(dx) <= TouchSlop && Math.Abs(dy) <= TouchSlop) return _listener.OnSingleTapUp(e);
                    float seconds = Math.Max(1, e.EventTime - down.EventTime) / 1000f;
                    float vx = dx / seconds, vy = dy / seconds;
                    return (Math.Abs(vx) > MinFlingVelocity || Math.Abs(vy) > MinFlingVelocity) && _listener.OnFling(down, e, vx, vy);
                default:
                    return false;
            }
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
        internal Animation(string name) { Name = name; }
        public string Name { get; }
        public long Duration { get; set; }
    }

    public static class AnimationUtils
    {
        public static Animation LoadAnimation(Context context, int id)
        {
            var xml = AppResources.Xml(id, "anim");
            return new Animation(AppResources.Entry(id)?.Name)
            {
                Duration = long.TryParse((string)xml.Attribute(XName.Get("duration", View.AndroidNs)), out var d) ? d : 0
            };
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6 }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text; Start = start; BeforeCount = before; AfterCount = after;
        }

        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}
