// Stand-in for Mono.Android (Android.App, the Android root namespace) and the Xamarin support library v7
// (Android.Support.V7.App): activities with their lifecycle run by the activity manager below (back stack,
// NoHistory, results, outside intents recorded), the application, dialogs that register themselves as shown.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 16908290;
            public const int List = 16908298;
            public const int Message = 16908299;
            public const int Text1 = 16908308;
            public const int Title = 16908310;
            public const int Button1 = 16908313;
            public const int Button2 = 16908314;
            public const int Button3 = 16908315;
            public const int Home = 16908332;
        }
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string Icon { get; set; }
        public string Label { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public string DataMimeType { get; set; }
        public string DataPathPattern { get; set; }

        // Android's matching for startActivity: action listed, every category listed (DEFAULT implied), and the
        // data (scheme, host, path pattern, MIME type) accepted when the filter names data.
        internal bool Matches(Intent intent)
        {
            var cats = Categories ?? Array.Empty<string>();
            if (!Actions.Contains(intent.Action) || !cats.Contains(Intent.CategoryDefault) || intent.Categories.Any(c => !cats.Contains(c))) return false;
            if (DataScheme == null) return intent.Data == null;
            var data = intent.Data;
            if (data == null || data.Scheme != DataScheme) return false;
            if (DataHost != null && DataHost != "*" && DataHost != data.Host) return false;
            if (DataPathPattern != null && !Regex.IsMatch(data.Path ?? "", "^(?:" + DataPathPattern.Replace(@"\\", @"\") + ")$")) return false;
            if (DataMimeType == null || DataMimeType == "*/*" || intent.Type == null) return true;
            var parts = DataMimeType.Split('/');
            return intent.Type.StartsWith(parts[0] + "/") && (parts[1] == "*" || intent.Type == DataMimeType);
        }
    }

    public class Application : Context
    {
        internal static Application Current;
        public static Context Context => Current;
        public static SynchronizationContext SynchronizationContext => Looper.MainLooper.SyncContext;
        public virtual void OnCreate() { }
    }

    public class ActionBar : Java.Lang.Object
    {
        string _title;
        internal Activity Owner;
        public string Title { get => _title ?? Owner?.Title; set => _title = value; }
        public bool DisplayHomeAsUpEnabled { get; private set; }
        public bool HomeButtonEnabled { get; private set; }
        public bool IsShowing { get; private set; } = true;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => DisplayHomeAsUpEnabled = showHomeAsUp;
        public void SetHomeButtonEnabled(bool enabled) => HomeButtonEnabled = enabled;
        /// <summary>
        /// Show and Hide only flip IsShowing in this stub; on Android they also show or hide the
        /// bar on screen.
        /// </summary>
        public void Show() => IsShowing = true;
        public void Hide() => IsShowing = false;
    }

    public class Activity : Context
    {
        internal enum State { New, Created, Started, Resumed, Paused, Stopped, Destroyed }
        internal State LifeState;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal bool NoHistory;
        internal ActionMode CurrentActionMode;
        Window _window;
        ActionBar _actionBar;
        IMenu _menu;
        bool _menuValid, _menuPosted;

        public Intent Intent { get; set; }
        public string Title { get; set; }
        public void SetTitle(int titleId) => Title = GetString(titleId);
        public Window Window => _window ??= new Window(this);
        public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public Application Application => Application.Current;
        public ActionBar ActionBar => _actionBar ??= CreateActionBar();
        internal virtual ActionBar CreateActionBar() => new ActionBar { Owner = this };
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => LifeState == State.Destroyed;
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnPostCreate(Bundle savedInstanceState) { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnBackPressed() => Finish();
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual bool DispatchTouchEvent(MotionEvent ev) => false;

        public virtual void SetContentView(int layoutResID)
        {
            Window.ContentParent.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.ContentParent, true);
        }

        public virtual void SetContentView(View view) => Window.SetContent(view);
        public View FindViewById(int id) => Window.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread) action();
            else Looper.MainLooper.Post(action);
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode) => ActivityManager.Start(this, intent, requestCode);
        public void SetResult(Result resultCode) => SetResult(resultCode, null);
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            Looper.MainLooper.Post(() => ActivityManager.Finish(this));
        }

        public bool NavigateUpTo(Intent upIntent) => ActivityManager.NavigateUpTo(this, upIntent);

        public virtual void InvalidateOptionsMenu()
        {
            _menuValid = false;
            if (_menuPosted) return;
            _menuPosted = true;
            // As Android: an invalidation while the menu is being rebuilt (from OnCreateOptionsMenu) is dropped.
            Looper.MainLooper.Post(() =>
            {
                if (!_menuValid && LifeState != State.Destroyed) GetOptionsMenu();
                _menuPosted = false;
                _menuValid = true;
            });
        }

        internal IMenu GetOptionsMenu()
        {
            if (_menuValid) return _menu;
            _menuValid = true;
            var menu = new Views.Menu(this);
            _menu = OnCreateOptionsMenu(menu) && OnPrepareOptionsMenu(menu) ? menu : null;
            return _menu;
        }

        public ActionMode StartActionMode(ActionMode.ICallback callback)
        {
            CurrentActionMode?.Finish();
            var mode = new ActionMode(this, callback);
            if (!callback.OnCreateActionMode(mode, mode.Menu)) return null;
            callback.OnPrepareActionMode(mode, mode.Menu);
            return CurrentActionMode = mode;
        }

        internal void Attach(Intent intent, Activity caller, int requestCode, ActivityAttribute attr)
        {
            Intent = intent;
            Caller = caller;
            RequestCode = requestCode;
            NoHistory = attr?.NoHistory == true || intent.Flags.HasFlag(ActivityFlags.NoHistory);
            Title = AppResources.ResolveString(attr?.Label) ?? AndroidHost.AppLabel ?? AndroidHost.PackageName;
        }

        internal void PerformCreate()
        {
            LifeState = State.Created;
            OnCreate(null);
            if (IsFinishing) return;
            OnStart();
            LifeState = State.Started;
            OnPostCreate(null);
            PerformResume();
        }

        internal void PerformResume()
        {
            if (LifeState != State.Started && LifeState != State.Paused) return;
            OnResume();
            OnPostResume();
            LifeState = State.Resumed;
            if (!_menuValid) InvalidateOptionsMenu();
        }

        internal void PerformPause()
        {
            if (LifeState != State.Resumed) return;
            OnPause();
            LifeState = State.Paused;
        }

        internal void PerformStop()
        {
            PerformPause();
            if (LifeState != State.Paused && LifeState != State.Started) return;
            if (!IsFinishing) OnSaveInstanceState(new Bundle());
            OnStop();
            LifeState = State.Stopped;
        }

        internal void PerformRestart()
        {
            if (LifeState == State.Stopped)
            {
                OnRestart();
                OnStart();
                LifeState = State.Started;
            }
            PerformResume();
        }

        internal void PerformDestroy()
        {
            PerformStop();
            if (LifeState == State.Destroyed) return;
            IsFinishing = true;
            LifeState = State.Destroyed;
            OnDestroy();
            lock (AndroidHost.Sync) AndroidHost.Dialogs.RemoveAll(d => d.Context == this);
        }

        internal void DeliverNewIntent(Intent intent)
        {
            PerformPause();
            OnNewIntent(intent);
            PerformRestart();
        }

        internal void DeliverResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    // The system's activity manager: one task, its back stack, and intents handed to other apps.
    internal static class ActivityManager
    {
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static Activity Top { get { lock (AndroidHost.Sync) return Stack.LastOrDefault(); } }

        static IEnumerable<Type> AppActivities() =>
            AndroidHost.AppAssembly == null ? Enumerable.Empty<Type>()
                : AndroidHost.TypesOf(AndroidHost.AppAssembly).Where(t => t.IsSubclassOf(typeof(Activity)) && !t.IsAbstract && t.IsDefined(typeof(ActivityAttribute), false));

        // An app activity for the intent, else null with outside = true when another app would take it.
        internal static Type Resolve(Intent intent, out bool outside)
        {
            outside = false;
            if (intent.ComponentType != null) return intent.ComponentType;
            if (intent.Component != null) return AppActivities().FirstOrDefault(t => t.FullName == intent.Component.ClassName);
            var match = AppActivities().FirstOrDefault(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Matches(intent)));
            outside = match == null && intent.Action != null;
            return match;
        }

        internal static void Start(Context from, Intent intent, int requestCode)
        {
            if (from != null && from is not Activity && !intent.Flags.HasFlag(ActivityFlags.NewTask))
                throw new Java.Lang.RuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            var type = Resolve(intent, out bool outside);
            if (type == null && outside)
            {
                // An intent that another app would take is only recorded in AndroidHost.Outside in
                // this stub, and nothing is started; on Android the other app's activity would be
                // launched.
                lock (AndroidHost.Sync) AndroidHost.Outside.Add(intent);
                return;
            }
            if (type == null || !type.IsSubclassOf(typeof(Activity)))
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            Looper.MainLooper.Post(() => Launch(type, intent, from as Activity, requestCode));
        }

        static void Launch(Type type, Intent intent, Activity caller, int requestCode)
        {
            var attr = type.GetCustomAttribute<ActivityAttribute>();
            bool singleTop = intent.Flags.HasFlag(ActivityFlags.SingleTop) || attr?.LaunchMode == LaunchMode.SingleTop;
            if (intent.Flags.HasFlag(ActivityFlags.ClearTask)) DestroyAll();
            else if (intent.Flags.HasFlag(ActivityFlags.ClearTop) && Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing) is { } existing)
            {
                foreach (var a in Stack.SkipWhile(a => a != existing).Skip(1).Reverse().ToList()) Destroy(a, false);
                if (singleTop) { existing.DeliverNewIntent(intent); return; }
                Destroy(existing, false);
            }
            var top = Top;
            if (singleTop && top != null && top.GetType() == type) { top.DeliverNewIntent(intent); return; }

            var activity = (Activity)Activator.CreateInstance(type);
            activity.Attach(intent, caller, requestCode, attr);
            top?.PerformPause();
            lock (AndroidHost.Sync) Stack.Add(activity);
            activity.PerformCreate();
            if (top == null) return;
            top.PerformStop();
            if (top.NoHistory) Destroy(top, false);
        }

        internal static void Finish(Activity a)
        {
            if (Stack.Contains(a)) Destroy(a, true);
        }

        static void Destroy(Activity a, bool resumeBelow)
        {
            bool wasTop = a == Top;
            a.IsFinishing = true;
            a.PerformPause();
            lock (AndroidHost.Sync) Stack.Remove(a);
            if (a.Caller != null && a.RequestCode >= 0 && !a.Caller.IsDestroyed)
                a.Caller.DeliverResult(a.RequestCode, a.ResultCode, a.ResultData);
            if (wasTop && resumeBelow) Top?.PerformRestart();
            a.PerformDestroy();
        }

        internal static void DestroyAll()
        {
            foreach (var a in Stack.AsEnumerable().Reverse().ToList()) Destroy(a, false);
        }

        // Up navigation: the activity named by the intent comes to the top again, those above it are finished.
        internal static bool NavigateUpTo(Activity from, Intent upIntent)
        {
            var type = Resolve(upIntent, out _);
            if (type == null) return false;
            if (!Stack.Any(a => a.GetType() == type)) from.Finish();
            Start(from, new Intent(upIntent).AddFlags(ActivityFlags.ClearTop), -1);
            return true;
        }
    }

    public class Dialog : Java.Lang.Object
    {
        Window _window;
        bool _cancelable = true;

        public Dialog(Context context) : this(context, 0) { }
        /// <summary>
        /// The theme resource is ignored in this stub, unlike Android, where the dialog takes its
        /// styling from that theme.
        /// </summary>
        public Dialog(Context context, int themeResId) { Context = context; }

        public Context Context { get; }
        public Window Window => _window ??= new Window(Context);
        public string Title { get; private set; }
        public bool IsShowing { get; private set; }
        public bool CanceledOnTouchOutside { get; private set; } = true;
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;

        public void SetTitle(string title) => Title = title;
        public void SetTitle(int titleId) => Title = Context.GetString(titleId);
        public void SetCancelable(bool flag) => _cancelable = flag;
        public void SetCanceledOnTouchOutside(bool cancel) => CanceledOnTouchOutside = cancel;
        public virtual void SetContentView(View view) => Window.SetContent(view);

        public virtual void SetContentView(int layoutResID)
        {
            Window.ContentParent.RemoveAllViews();
            LayoutInflater.From(Context).Inflate(layoutResID, Window.ContentParent, true);
        }

        public View FindViewById(int id) => Window.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public virtual void Show()
        {
            lock (AndroidHost.Sync) if (!AndroidHost.Dialogs.Contains(this)) AndroidHost.Dialogs.Add(this);
            IsShowing = true;
        }

        // As on Android the dismiss listener runs later, from the UI queue.
        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            lock (AndroidHost.Sync) AndroidHost.Dialogs.Remove(this);
            Looper.MainLooper.Post(() => DismissEvent?.Invoke(this, EventArgs.Empty));
        }

        public virtual void Cancel()
        {
            if (IsShowing) Looper.MainLooper.Post(() => CancelEvent?.Invoke(this, EventArgs.Empty));
            Dismiss();
        }

        public virtual void OnBackPressed()
        {
            if (_cancelable) Cancel();
        }
    }

    // What an AlertDialog.Builder collects; Apply turns it into the dialog's views: title, message (android:id/message),
    // item list (android:id/list) and buttons (android:id/button1 positive, button2 negative, button3 neutral).
    internal sealed class AlertParams
    {
        internal string Title, Message;
        internal View View;
        internal bool Cancelable = true;
        internal readonly string[] ButtonText = new string[3];
        internal readonly EventHandler<DialogClickEventArgs>[] ButtonHandler = new EventHandler<DialogClickEventArgs>[3];
        internal string[] Items;
        internal bool[] Checked;
        internal int CheckedItem = -1, Mode;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        internal EventHandler<DialogMultiChoiceClickEventArgs> MultiHandler;

        internal void Apply(Dialog d)
        {
            var c = d.Context;
            d.SetTitle(Title);
            d.SetCancelable(Cancelable);
            var root = new LinearLayout(c);
            if (Message != null) root.AddView(new TextView(c) { Id = Resource.Id.Message, Text = Message });
            if (Items != null)
            {
                var adapter = new ChoiceAdapter(this);
                var list = new ListView(c) { Id = Resource.Id.List, Adapter = adapter };
                list.ItemClick += (s, e) => { Click(d, e.Position); adapter.NotifyDataSetChanged(); };
                root.AddView(list);
            }
            if (View != null) root.AddView(View);
            for (int i = 0; i < 3; i++)
            {
                if (ButtonText[i] == null) continue;
                int which = -1 - i;
                var handler = ButtonHandler[i];
                var button = new Button(c) { Id = Resource.Id.Button1 + i, Text = ButtonText[i] };
                button.Click += (s, e) => { handler?.Invoke(d, new DialogClickEventArgs(which)); d.Dismiss(); };
                root.AddView(button);
            }
            d.SetContentView(root);
        }

        void Click(Dialog d, int position)
        {
            if (Mode == 2)
            {
                Checked[position] = !Checked[position];
                MultiHandler?.Invoke(d, new DialogMultiChoiceClickEventArgs(position, Checked[position]));
                return;
            }
            if (Mode == 1) CheckedItem = position;
            ItemHandler?.Invoke(d, new DialogClickEventArgs(position));
            if (Mode == 0) d.Dismiss();
        }

        sealed class ChoiceAdapter : BaseAdapter
        {
            readonly AlertParams _p;
            public ChoiceAdapter(AlertParams p) { _p = p; }
            public override int Count => _p.Items.Length;
            public override Java.Lang.Object GetItem(int position) => _p.Items[position];
            public override long GetItemId(int position) => position;

            public override View GetView(int position, View convertView, ViewGroup parent) =>
                _p.Mode == 0 ? new TextView(parent.Context) { Text = _p.Items[position] }
                    : new CheckBox(parent.Context) { Text = _p.Items[position], Checked = _p.Mode == 2 ? _p.Checked[position] : _p.CheckedItem == position };
        }
    }

    public abstract class AlertDialogBuilder<TBuilder, TDialog> : Java.Lang.Object
        where TBuilder : AlertDialogBuilder<TBuilder, TDialog> where TDialog : Dialog
    {
        internal readonly AlertParams P = new AlertParams();
        protected AlertDialogBuilder(Context context) { Context = context; }
        public Context Context { get; }
        protected abstract TDialog NewDialog();
        TBuilder Self => (TBuilder)this;

        public TBuilder SetTitle(string title) { P.Title = title; return Self; }
        public TBuilder SetTitle(int titleId) => SetTitle(Context.GetString(titleId));
        public TBuilder SetMessage(string message) { P.Message = message; return Self; }
        public TBuilder SetMessage(int messageId) => SetMessage(Context.GetString(messageId));
        TBuilder Button(int i, string text, EventHandler<DialogClickEventArgs> handler) { P.ButtonText[i] = text; P.ButtonHandler[i] = handler; return Self; }
        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(0, text, handler);
        public TBuilder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(0, Context.GetString(textId), handler);
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(1, text, handler);
        public TBuilder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(1, Context.GetString(textId), handler);
        public TBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(2, text, handler);
        public TBuilder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { P.Items = items; P.ItemHandler = handler; P.Mode = 0; return Self; }

        public TBuilder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler)
        {
            P.Items = items; P.CheckedItem = checkedItem; P.ItemHandler = handler; P.Mode = 1;
            return Self;
        }

        public TBuilder SetMultiChoiceItems(string[] items, bool[] checkedItems, EventHandler<DialogMultiChoiceClickEventArgs> handler)
        {
            P.Items = items; P.Checked = checkedItems ?? new bool[items.Length]; P.MultiHandler = handler; P.Mode = 2;
            return Self;
        }

        public TBuilder SetView(View view) { P.View = view; return Self; }
        public TBuilder SetCancelable(bool cancelable) { P.Cancelable = cancelable; return Self; }

        public TDialog Create()
        {
            var dialog = NewDialog();
            P.Apply(dialog);
            return dialog;
        }

        public TDialog Show()
        {
            var dialog = Create();
            dialog.Show();
            return dialog;
        }
    }

    public class AlertDialog : Dialog
    {
        internal AlertDialog(Context context) : base(context) { }
        public Button GetButton(int whichButton) => FindViewById<Button>(Resource.Id.Button1 - 1 - whichButton);
        public ListView ListView => FindViewById<ListView>(Resource.Id.List);

        public class Builder : AlertDialogBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context) { }
            protected override AlertDialog NewDialog() => new AlertDialog(Context);
        }
    }
}

namespace Android.Support.V7.App
{
    using Android.App;
    using Android.Support.V4.Widget;
    using Android.Support.V7.Widget;

    public class ActionBar : global::Android.App.ActionBar { }

    public class AppCompatActivity : Activity
    {
        internal override global::Android.App.ActionBar CreateActionBar() => new ActionBar { Owner = this };
        public ActionBar SupportActionBar => (ActionBar)base.ActionBar;
        public Toolbar SupportToolbar { get; private set; }
        /// <summary>
        /// The toolbar is only recorded in this stub, unlike the support library, where it becomes
        /// the activity's action bar so that SupportActionBar works through it; here
        /// SupportActionBar stays the separately created bar.
        /// </summary>
        public void SetSupportActionBar(Toolbar toolbar) => SupportToolbar = toolbar;
        public ActionMode StartSupportActionMode(ActionMode.ICallback callback) => StartActionMode(callback);
        public void SupportInvalidateOptionsMenu() => InvalidateOptionsMenu();
    }

    public class ActionBarActivity : AppCompatActivity { }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
        public AppCompatDialog(Context context, int theme) : base(context, theme) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        internal AlertDialog(Context context) : base(context) { }
        public Button GetButton(int whichButton) => FindViewById<Button>(global::Android.Resource.Id.Button1 - 1 - whichButton);
        public ListView ListView => FindViewById<ListView>(global::Android.Resource.Id.List);

        public class Builder : AlertDialogBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context) { }
            protected override AlertDialog NewDialog() => new AlertDialog(Context);
        }
    }

    // The action bar's home button opens and closes the drawer.
    public class ActionBarDrawerToggle : Java.Lang.Object
    {
        const int Start = 8388611;
        readonly DrawerLayout _drawer;

        /// <summary>
        /// The activity and the two content-description resources are ignored in this stub; on
        /// Android the toggle uses them to set up the home indicator and to announce the drawer
        /// opening and closing.
        /// </summary>
        public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            _drawer = drawerLayout;
        }

        public bool DrawerIndicatorEnabled { get; set; } = true;
        /// <summary>
        /// SyncState does nothing in this stub, unlike Android, where it sets the indicator to
        /// match whether the drawer is open.
        /// </summary>
        public void SyncState() { }

        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item == null || item.ItemId != global::Android.Resource.Id.Home || !DrawerIndicatorEnabled) return false;
            if (_drawer.IsDrawerOpen(Start)) _drawer.CloseDrawer(Start); else _drawer.OpenDrawer(Start);
            return true;
        }
    }
}
