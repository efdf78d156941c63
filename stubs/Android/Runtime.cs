// Stand-in for Mono.Android: Android.Runtime and Android.OS (the one UI thread "main" with its message queue),
// plus AndroidHost, the host's side of the device (what the phone's system and its user do; app code never calls it).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName) { FullName = fullName; }
        public string FullName { get; }
        public bool IsApplication { get; set; }
    }

    public static class ResourceIdManager
    {
        // Library designers ask the application's designer to push its ids into them.
        public static void UpdateIdValues() =>
            Content.Res.AppResources.Designer?.GetMethod("UpdateIdValues", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)?.Invoke(null, null);
    }

    // HOST ONLY. The device around the app: starts the application, launches activities as the launcher or
    // another app would, drives the UI thread and shows what is on the screen. App code never calls this.
    public static class AndroidHost
    {
        internal static readonly object Sync = new object();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<string> ToastTexts = new List<string>();
        internal static readonly List<Intent> Outside = new List<Intent>();
        static readonly List<Exception> _crashes = new List<Exception>();
        static int _work;

        internal static Assembly AppAssembly;
        internal static string PackageName = "app", VersionName = "1.0", AppLabel;
        internal static int VersionCode = 1;

        public static string DataFolder =>
            Environment.GetEnvironmentVariable("MAM_DEVICE_DATA") is { Length: > 0 } d ? d
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".mam-device");

        public static TimeSpan QuietPeriod { get; set; } = TimeSpan.FromMilliseconds(200);

        public static Application Application { get; private set; }

        // Installs and starts the app: reads the manifest (AndroidManifest.xml or Properties/AndroidManifest.xml
        // beside the app) and creates the Application and the app's content providers on the UI thread.
        public static void Start(Assembly app)
        {
            AppAssembly = app;
            Content.Res.AppResources.Reset();
            var manifest = new[] { "AndroidManifest.xml", "Properties/AndroidManifest.xml" }
                .Select(p => Path.Combine(AppContext.BaseDirectory, p)).FirstOrDefault(File.Exists);
            PackageName = Content.Res.AppResources.Designer?.Namespace ?? app.GetName().Name;
            if (manifest != null)
            {
                XNamespace a = "http://schemas.android.com/apk/res/android";
                var root = XDocument.Load(manifest).Root;
                PackageName = (string)root.Attribute("package") ?? PackageName;
                VersionName = (string)root.Attribute(a + "versionName") ?? VersionName;
                VersionCode = int.TryParse((string)root.Attribute(a + "versionCode"), out var vc) ? vc : VersionCode;
                AppLabel = Content.Res.AppResources.ResolveString((string)root.Element("application")?.Attribute(a + "label"));
            }
            Invoke(() =>
            {
                var appType = TypesOf(app).FirstOrDefault(t => t.IsSubclassOf(typeof(Application)) && !t.IsAbstract) ?? typeof(Application);
                Application = (Application)Activator.CreateInstance(appType);
                Application.Current = Application;
                // The manifest declares the providers of the app and of the libraries it ships with.
                ContentResolver.CreateProviders(app.GetReferencedAssemblies().Select(Assembly.Load).Prepend(app).SelectMany(TypesOf));
                Application.OnCreate();
            });
        }

        // Ends the app: destroys every activity and forgets dialogs, toasts, intents and crashes.
        public static void Stop()
        {
            Invoke(() => ActivityManager.DestroyAll());
            lock (Sync) { Dialogs.Clear(); ToastTexts.Clear(); Outside.Clear(); _crashes.Clear(); }
            Content.SharedPreferences.Reset();
            Application.Current = null;
            Application = null;
        }

        internal static IEnumerable<Type> TypesOf(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        public static Type MainLauncherType =>
            TypesOf(AppAssembly).FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        // As the launcher does when the app icon is tapped.
        public static void LaunchMainActivity()
        {
            var intent = new Intent(Intent.ActionMain).AddCategory(Intent.CategoryLauncher);
            intent.SetComponentType(MainLauncherType ?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] in the app"));
            Launch(intent.AddFlags(ActivityFlags.NewTask));
        }

        // As another app does with startActivity (e.g. a file manager opening a file with a VIEW intent).
        public static void Launch(Intent intent) => ActivityManager.Start(null, intent, -1);

        public static void Launch(Type activityType, Intent intent = null)
        {
            intent ??= new Intent();
            intent.SetComponentType(activityType);
            Launch(intent);
        }

        public static void RunOnUiThread(Action action) => OS.Looper.MainLooper.Post(action);
        public static void Invoke(Action action) => OS.Looper.MainLooper.Invoke(action);
        public static T Invoke<T>(Func<T> func) { T r = default; Invoke(() => { r = func(); }); return r; }

        // True once the UI queue, page loads and the thread pool have been quiet for QuietPeriod.
        public static bool WaitForIdle(TimeSpan timeout)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            long last = -1;
            var quietSince = TimeSpan.Zero;
            var looper = OS.Looper.MainLooper;
            while (sw.Elapsed < timeout)
            {
                long stamp = looper.Stamp;
                bool idle = looper.IsIdle && Volatile.Read(ref _work) == 0 && ThreadPool.PendingWorkItemCount == 0;
                if (!idle || stamp != last) { last = stamp; quietSince = sw.Elapsed; }
                else if (sw.Elapsed - quietSince >= QuietPeriod) return true;
                Thread.Sleep(10);
            }
            return false;
        }

        // Polls the condition on the UI thread until it holds.
        public static bool WaitFor(Func<bool> condition, TimeSpan timeout)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (sw.Elapsed < timeout)
            {
                if (Invoke(condition)) return true;
                Thread.Sleep(20);
            }
            return false;
        }

        public static Activity CurrentActivity => ActivityManager.Top;
        public static IReadOnlyList<Activity> BackStack { get { lock (Sync) return ActivityManager.Stack.ToList(); } }
        public static IReadOnlyList<Dialog> ShownDialogs { get { lock (Sync) return Dialogs.ToList(); } }
        public static IReadOnlyList<string> Toasts { get { lock (Sync) return ToastTexts.ToList(); } }
        public static IReadOnlyList<Intent> OutsideIntents { get { lock (Sync) return Outside.ToList(); } }
        public static IReadOnlyList<Exception> Crashes { get { lock (Sync) return _crashes.ToList(); } }
        public static ActionMode CurrentActionMode => CurrentActivity?.CurrentActionMode;

        // The current activity's options menu, created (OnCreateOptionsMenu + OnPrepareOptionsMenu) if needed.
        public static IMenu OptionsMenu => Invoke(() => CurrentActivity?.GetOptionsMenu());

        public static bool SelectOptionsItem(IMenuItem item) => Invoke(() => CurrentActivity != null && CurrentActivity.OnOptionsItemSelected(item));

        // The action bar's home/up button.
        public static bool PressUp() => SelectOptionsItem(new Menu.MenuItem(0, Android.Resource.Id.Home, 0, "Up"));

        public static bool ClickActionItem(IMenuItem item) => Invoke(() => CurrentActionMode != null && CurrentActionMode.Callback.OnActionItemClicked(CurrentActionMode, item));

        // Back key: the top dialog, else the action mode, else the activity gets it.
        public static void PressBack() => Invoke(() =>
        {
            Dialog dialog;
            lock (Sync) dialog = Dialogs.LastOrDefault();
            var activity = CurrentActivity;
            if (dialog != null) dialog.OnBackPressed();
            else if (activity?.CurrentActionMode != null) activity.CurrentActionMode.Finish();
            else activity?.OnBackPressed();
        });

        // A finger tap: only shown and enabled views take it.
        public static bool Tap(View view) => Invoke(() => view.IsShown && view.Enabled && view.PerformClick());

        // A horizontal fling across the current activity.
        public static void Swipe(bool toLeft) => Invoke(() =>
        {
            var a = CurrentActivity;
            if (a == null) return;
            long t = Environment.TickCount64;
            a.DispatchTouchEvent(MotionEvent.Obtain(t, t, MotionEventActions.Down, 600, 800, 0));
            a.DispatchTouchEvent(MotionEvent.Obtain(t, t + 60, MotionEventActions.Move, toLeft ? 400 : 800, 800, 0));
            a.DispatchTouchEvent(MotionEvent.Obtain(t, t + 120, MotionEventActions.Up, toLeft ? 100 : 1100, 800, 0));
        });

        internal static void BeginWork() => Interlocked.Increment(ref _work);
        internal static void EndWork() => Interlocked.Decrement(ref _work);

        internal static void ReportCrash(Exception e)
        {
            if (e is TargetInvocationException { InnerException: { } inner }) e = inner;
            lock (Sync) _crashes.Add(e);
            Console.Error.WriteLine("E/AndroidRuntime: FATAL EXCEPTION: main" + Environment.NewLine + e);
        }
    }
}

namespace Android.OS
{
    public interface IParcelable { }

    public enum BuildVersionCodes { Kitkat = 19, Lollipop = 21, LollipopMr1 = 22, M = 23 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// In this stub SdkInt is always M (API 23), whereas on a device Build.VERSION.SdkInt
            /// gives the API level of the system the app runs on. Version checks against Kitkat,
            /// Lollipop or M therefore always take the M branch here.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
        }
    }

    // The message queue of a thread. MainLooper owns the app's UI thread "main".
    public sealed class Looper : Java.Lang.Object
    {
        static Looper _main;
        [ThreadStatic] static Looper _mine;
        readonly object _lock = new object();
        readonly List<(long Due, long Seq, Action Run)> _queue = new List<(long, long, Action)>();
        readonly Thread _thread;
        long _seq;
        bool _busy;
        internal long Stamp;
        internal readonly SynchronizationContext SyncContext;

        Looper(string name)
        {
            SyncContext = new LooperSynchronizationContext(this);
            _thread = new Thread(Loop) { Name = name, IsBackground = true };
            _thread.Start();
        }

        /// <summary>
        /// In this stub the main looper is a background thread named "main", started the first time
        /// MainLooper is read. On Android it is the process's own main thread. The caller that
        /// first touches MainLooper never becomes the UI thread, so UI work has to go through Post
        /// or Invoke.
        /// </summary>
        public static Looper MainLooper { get { lock (typeof(Looper)) return _main ??= new Looper("main"); } }
        public static Looper MyLooper() => _mine;
        public bool IsCurrentThread => Thread.CurrentThread == _thread;

        internal bool Post(Action action, long delayMillis = 0)
        {
            lock (_lock)
            {
                _queue.Add((Environment.TickCount64 + delayMillis, _seq++, action));
                Stamp++;
                Monitor.PulseAll(_lock);
            }
            // Post always returns true here because this looper never quits. On Android,
            // Handler.post returns false once the looper is exiting.
            return true;
        }

        internal bool IsIdle
        {
            get { lock (_lock) return !_busy && !_queue.Exists(m => m.Due <= Environment.TickCount64); }
        }

        internal void Invoke(Action action)
        {
            if (IsCurrentThread) { action(); return; }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        void Loop()
        {
            _mine = this;
            SynchronizationContext.SetSynchronizationContext(SyncContext);
            while (true)
            {
                Action run;
                lock (_lock)
                {
                    while (true)
                    {
                        int next = -1;
                        for (int i = 0; i < _queue.Count; i++)
                            if (next < 0 || _queue[i].Due < _queue[next].Due || (_queue[i].Due == _queue[next].Due && _queue[i].Seq < _queue[next].Seq)) next = i;
                        long now = Environment.TickCount64;
                        if (next >= 0 && _queue[next].Due <= now)
                        {
                            run = _queue[next].Run;
                            _queue.RemoveAt(next);
                            _busy = true;
                            break;
                        }
                        Monitor.Wait(_lock, next < 0 ? Timeout.Infinite : (int)Math.Max(1, _queue[next].Due - now));
                    }
                }
                // An exception from a queued action is recorded through ReportCrash, and the loop
                // goes on to the next message. On Android, an uncaught exception on the main
                // thread ends the app. Whatever state the failed action left behind stays in place
                // for the messages that follow.
                try { run(); }
                catch (Exception e) { Runtime.AndroidHost.ReportCrash(e); }
                finally { lock (_lock) { _busy = false; Stamp++; } }
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;
            public LooperSynchronizationContext(Looper looper) { _looper = looper; }
            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => _looper.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// On a thread with no looper, this stub falls back to MainLooper. Android's parameterless
        /// Handler constructor throws a RuntimeException there instead. Only the "main" thread sets
        /// MyLooper, so every Handler built here posts to "main".
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper) { }
        public Handler(Looper looper) { Looper = looper; }
        public Looper Looper { get; }
        public bool Post(Action action) => Looper.Post(action);
        public bool PostDelayed(Action action, long delayMillis) => Looper.Post(action, delayMillis);
    }

    public class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> _map = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) foreach (var kv in other._map) _map[kv.Key] = kv.Value; }
        public int Size() => _map.Count;
        public ICollection<string> KeySet() => _map.Keys;
        public bool ContainsKey(string key) => _map.ContainsKey(key);
        public void Remove(string key) => _map.Remove(key);
        public object Get(string key) => _map.TryGetValue(key, out var v) ? v : null;
        T Get<T>(string key, T def) => _map.TryGetValue(key, out var v) && v is T t ? t : def;
        public void PutString(string key, string value) => _map[key] = value;
        public string GetString(string key) => Get<string>(key, null);
        public string GetString(string key, string defaultValue) => Get(key, defaultValue);
        public void PutStringArray(string key, string[] value) => _map[key] = value;
        public string[] GetStringArray(string key) => Get<string[]>(key, null);
        public void PutInt(string key, int value) => _map[key] = value;
        public int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public void PutLong(string key, long value) => _map[key] = value;
        public long GetLong(string key, long defaultValue = 0) => Get(key, defaultValue);
        public void PutBoolean(string key, bool value) => _map[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => Get(key, defaultValue);
        public void PutParcelable(string key, IParcelable value) => _map[key] = value;
        public IParcelable GetParcelable(string key) => Get<IParcelable>(key, null);
        public void PutBundle(string key, Bundle value) => _map[key] = value;
        public Bundle GetBundle(string key) => Get<Bundle>(key, null);
        public override string ToString() => "Bundle[{" + string.Join(", ", _map.Select(kv => kv.Key + "=" + Show(kv.Value))) + "}]";
        static string Show(object v) => v is string[] a ? "[" + string.Join(", ", a) + "]" : v?.ToString() ?? "null";
    }

    [Flags]
    public enum ParcelFileMode { ReadOnly = 0x10000000, WriteOnly = 0x20000000, ReadWrite = 0x30000000, Create = 0x08000000, Truncate = 0x04000000, Append = 0x02000000 }

    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal Stream Stream { get; private set; }

        public static ParcelFileDescriptor Open(Java.IO.File file, ParcelFileMode mode)
        {
            bool create = mode.HasFlag(ParcelFileMode.Create);
            if (!create && !File.Exists(file.Path)) throw new Java.IO.FileNotFoundException(file.Path + ": open failed: ENOENT (No such file or directory)");
            var access = (mode & ParcelFileMode.ReadWrite) switch
            {
                ParcelFileMode.ReadOnly => FileAccess.Read,
                ParcelFileMode.WriteOnly => FileAccess.Write,
                _ => FileAccess.ReadWrite
            };
            var fileMode = mode.HasFlag(ParcelFileMode.Truncate) ? FileMode.Truncate : mode.HasFlag(ParcelFileMode.Append) ? FileMode.Append : create ? FileMode.OpenOrCreate : FileMode.Open;
            return new ParcelFileDescriptor { Stream = new FileStream(file.Path, fileMode, access, FileShare.ReadWrite) };
        }

        public long StatSize => Stream.Length;
        public void Close() => Stream.Dispose();
        protected override void Dispose(bool disposing) { if (disposing) Stream?.Dispose(); }
    }
}
