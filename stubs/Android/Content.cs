// Stand-in for Mono.Android: Android.Content (contexts, intents, shared preferences, content providers),
// Android.Content.PM, Android.Net, Android.Database, Android.Provider, Android.Preferences, Android.Security,
// Android.Util. Shared preferences are XML files under <device data>/shared_prefs, as on a phone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0, WorldReadable = 1, WorldWriteable = 2, Append = 32768 }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1, ClearTask = 0x8000, ReorderToFront = 0x20000, ClearTop = 0x4000000,
        NewTask = 0x10000000, SingleTop = 0x20000000, NoHistory = 0x40000000
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string LayoutInflaterService = "layout_inflater";
        public virtual Resources Resources => Resources.Instance;
        public virtual string PackageName => AndroidHost.PackageName;
        public virtual PackageManager PackageManager => PackageManager.Instance;
        public virtual AssetManager Assets => AssetManager.Instance;
        public virtual Context ApplicationContext => Application.Context;
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual Looper MainLooper => Looper.MainLooper;
        public Java.IO.File FilesDir => DataDir("files");
        public Java.IO.File CacheDir => DataDir("cache");

        static Java.IO.File DataDir(string name)
        {
            var dir = new Java.IO.File(AndroidHost.DataFolder, name);
            dir.Mkdirs();
            return dir;
        }

        /// <summary>
        /// The mode is ignored here. Android applies it and, from API 24 on, throws
        /// SecurityException for the world-readable and world-writeable modes.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
        public virtual void StartActivity(Intent intent) => ActivityManager.Start(this, intent, -1);
        public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs) => new TypedArray(set, attrs);
        public string GetString(int resId) => Resources.GetString(resId);
        public string GetString(int resId, params object[] formatArgs) => Resources.GetString(resId, formatArgs);
        /// <summary>
        /// Only the layout inflater service exists in this stub; any other name gives null, whereas
        /// Android returns its system services.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name) => name == LayoutInflaterService ? LayoutInflater.From(this) : null;
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls) { PackageName = pkg; ClassName = cls; }
        public string PackageName { get; }
        public string ClassName { get; }
        public override string ToString() => PackageName + "/" + ClassName;
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        readonly List<string> _categories = new List<string>();
        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { SetComponentType(type); }
        public Intent(Intent other)
        {
            Action = other.Action; Data = other.Data; Type = other.Type; Flags = other.Flags; Component = other.Component;
            ComponentType = other.ComponentType; _categories.AddRange(other._categories);
            if (other.Extras != null) Extras = new Bundle(other.Extras);
        }

        public string Action { get; set; }
        public Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; set; }
        public ComponentName Component { get; private set; }
        internal Type ComponentType { get; private set; }
        public ICollection<string> Categories => _categories;
        public Bundle Extras { get; private set; }

        internal Intent SetComponentType(Type type)
        {
            ComponentType = type;
            Component = new ComponentName(AndroidHost.PackageName, type.FullName);
            return this;
        }

        public Intent SetClass(Context packageContext, Type type) => SetComponentType(type);
        public Intent SetAction(string action) { Action = action; return this; }
        /// <summary>
        /// Unlike Android, setting the data here leaves an earlier type in place.
        /// </summary>
        public Intent SetData(Net.Uri data) { Data = data; return this; }
        /// <summary>
        /// Unlike Android, setting the type here leaves an earlier data URI in place.
        /// </summary>
        public Intent SetType(string type) { Type = type; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddCategory(string category) { _categories.Add(category); return this; }

        Bundle Ensure() => Extras ??= new Bundle();
        public Intent PutExtra(string name, string value) { Ensure().PutString(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { Ensure().PutStringArray(name, value); return this; }
        public Intent PutExtra(string name, int value) { Ensure().PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { Ensure().PutLong(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Ensure().PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { Ensure().PutParcelable(name, value); return this; }
        /// <summary>
        /// Replaces the extras here, whereas Android adds the given bundle's entries to the
        /// existing ones.
        /// </summary>
        public Intent PutExtras(Bundle extras) { if (extras != null) Extras = new Bundle(extras); return this; }
        public bool HasExtra(string name) => Extras?.ContainsKey(name) == true;
        public string GetStringExtra(string name) => Extras?.GetString(name);
        public string[] GetStringArrayExtra(string name) => Extras?.GetStringArray(name);
        public int GetIntExtra(string name, int defaultValue) => Extras?.GetInt(name, defaultValue) ?? defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras?.GetBoolean(name, defaultValue) ?? defaultValue;
        public IParcelable GetParcelableExtra(string name) => Extras?.GetParcelable(name);

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target).PutExtra(ExtraTitle, title);

        public ComponentName ResolveActivity(PackageManager pm)
        {
            var type = ActivityManager.Resolve(this, out bool outside);
            // An intent handled outside the app gets a made-up component
            // "android/outside:<action>" here, whereas Android names the real activity.
            return type != null ? new ComponentName(AndroidHost.PackageName, type.FullName) : outside ? new ComponentName("android", "outside:" + Action) : null;
        }

        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null) parts.Add("act=" + Action);
            if (_categories.Count > 0) parts.Add("cat=[" + string.Join(",", _categories) + "]");
            if (Data != null) parts.Add("dat=" + Data);
            if (Type != null) parts.Add("typ=" + Type);
            if (Flags != 0) parts.Add("flg=0x" + ((int)Flags).ToString("x"));
            if (Component != null) parts.Add("cmp=" + Component);
            if (Extras != null) parts.Add("extras=" + Extras);
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class DialogMultiChoiceClickEventArgs : EventArgs
    {
        public DialogMultiChoiceClickEventArgs(int which, bool isChecked) { Which = which; IsChecked = isChecked; }
        public int Which { get; }
        public bool IsChecked { get; }
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        string GetString(string key, string defValue);
        IDictionary<string, object> All { get; }
        ISharedPreferencesEditor Edit();
    }

    // One file per preference name: <device data>/shared_prefs/<name>.xml in Android's own format.
    internal sealed class SharedPreferences : ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> Open = new Dictionary<string, SharedPreferences>();
        readonly string _file;
        readonly Dictionary<string, string> _map = new Dictionary<string, string>();

        SharedPreferences(string file)
        {
            _file = file;
            if (File.Exists(file))
                foreach (var e in XDocument.Load(file).Root.Elements("string")) _map[(string)e.Attribute("name")] = e.Value;
        }

        internal static ISharedPreferences Get(string name)
        {
            var file = Path.Combine(AndroidHost.DataFolder, "shared_prefs", name + ".xml");
            lock (Open) return Open.TryGetValue(file, out var p) ? p : Open[file] = new SharedPreferences(file);
        }

        internal static void Reset() { lock (Open) Open.Clear(); }

        public bool Contains(string key) { lock (_map) return _map.ContainsKey(key); }
        public string GetString(string key, string defValue) { lock (_map) return _map.TryGetValue(key, out var v) ? v : defValue; }
        public IDictionary<string, object> All { get { lock (_map) return _map.ToDictionary(kv => kv.Key, kv => (object)kv.Value); } }
        public ISharedPreferencesEditor Edit() => new Editor(this);

        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences _prefs;
            readonly Dictionary<string, string> _changes = new Dictionary<string, string>();
            bool _clear;
            public Editor(SharedPreferences prefs) { _prefs = prefs; }
            public ISharedPreferencesEditor PutString(string key, string value) { _changes[key] = value; return this; }
            public ISharedPreferencesEditor Remove(string key) { _changes[key] = null; return this; }
            public ISharedPreferencesEditor Clear() { _clear = true; return this; }
            /// <summary>
            /// Writes the file synchronously here; Android's Apply updates memory at once and
            /// writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();

            public bool Commit()
            {
                lock (_prefs._map)
                {
                    if (_clear) _prefs._map.Clear();
                    foreach (var kv in _changes)
                        if (kv.Value == null) _prefs._map.Remove(kv.Key); else _prefs._map[kv.Key] = kv.Value;
                    Directory.CreateDirectory(Path.GetDirectoryName(_prefs._file));
                    new XDocument(new XElement("map", _prefs._map.Select(kv => new XElement("string", new XAttribute("name", kv.Key), kv.Value))))
                        .Save(_prefs._file);
                }
                // True here whenever nothing throws; a failed write raises an exception instead of
                // returning false as on Android.
                return true;
            }
        }
    }

    public class ContentValues : Java.Lang.Object { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentProviderAttribute : Attribute
    {
        public ContentProviderAttribute(string[] authorities) { Authorities = authorities; }
        public string[] Authorities { get; }
        public string Name { get; set; }
        public bool GrantUriPermissions { get; set; }
        public bool Exported { get; set; }
    }

    public abstract class ContentProvider : Java.Lang.Object
    {
        public Context Context => Application.Context;
        public abstract bool OnCreate();
        public abstract ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);
        public abstract string GetType(Net.Uri uri);
        public abstract Net.Uri Insert(Net.Uri uri, ContentValues values);
        public abstract int Delete(Net.Uri uri, string selection, string[] selectionArgs);
        public abstract int Update(Net.Uri uri, ContentValues values, string selection, string[] selectionArgs);
        public virtual ParcelFileDescriptor OpenFile(Net.Uri uri, string mode) => throw new Java.IO.FileNotFoundException("No files supported by provider at " + uri);
    }

    // What other apps use to read content:// URIs the app hands out; providers come from [ContentProvider].
    public class ContentResolver : Java.Lang.Object
    {
        public const string SchemeFile = "file";
        public const string SchemeContent = "content";
        internal static readonly ContentResolver Instance = new ContentResolver();
        static readonly Dictionary<string, ContentProvider> Providers = new Dictionary<string, ContentProvider>();

        internal static void CreateProviders(IEnumerable<Type> types)
        {
            lock (Providers)
            {
                Providers.Clear();
                foreach (var t in types)
                    if (t.GetCustomAttribute<ContentProviderAttribute>() is { } attr && !t.IsAbstract)
                    {
                        var provider = (ContentProvider)Activator.CreateInstance(t);
                        provider.OnCreate();
                        foreach (var a in attr.Authorities) Providers[a] = provider;
                    }
            }
        }

        ContentProvider Provider(Net.Uri uri)
        {
            lock (Providers)
                return Providers.TryGetValue(uri.Authority ?? "", out var p) ? p : throw new Java.IO.FileNotFoundException("No content provider: " + uri);
        }

        /// <summary>
        /// An unknown authority throws FileNotFoundException here, whereas Android's query returns
        /// null.
        /// </summary>
        public ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            Provider(uri).Query(uri, projection, selection, selectionArgs, sortOrder);

        /// <summary>
        /// A content URI with an unknown authority throws here, whereas Android returns null.
        /// </summary>
        public string GetType(Net.Uri uri) => uri.Scheme == SchemeContent ? Provider(uri).GetType(uri) : null;

        public Stream OpenInputStream(Net.Uri uri)
        {
            // Only file and content schemes are handled. An android.resource URI falls through to
            // the provider lookup and throws, whereas Android opens the resource.
            if (uri.Scheme == SchemeFile) return ParcelFileDescriptor.Open(new Java.IO.File(uri.Path), ParcelFileMode.ReadOnly).Stream;
            return Provider(uri).OpenFile(uri, "r").Stream;
        }
    }

    public class UriMatcher : Java.Lang.Object
    {
        public const int NoMatch = -1;
        readonly int _rootCode;
        readonly List<(string Authority, string[] Segments, int Code)> _patterns = new List<(string, string[], int)>();
        public UriMatcher(int code) { _rootCode = code; }

        public void AddURI(string authority, string path, int code) =>
            _patterns.Add((authority, (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries), code));

        public int Match(Net.Uri uri)
        {
            var segs = uri.PathSegments;
            foreach (var p in _patterns)
                if (p.Authority == uri.Authority && p.Segments.Length == segs.Count &&
                    p.Segments.Select((s, i) => s == "*" || (s == "#" && segs[i].All(char.IsDigit) && segs[i].Length > 0) || s == segs[i]).All(m => m))
                    return p.Code;
            return segs.Count == 0 && uri.Authority == null ? _rootCode : NoMatch;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum PackageInfoFlags { Activities = 1, MetaData = 128 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Instance = new PackageManager();

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }

        /// <summary>
        /// Only the app's own package is known here; any other name throws, even for packages
        /// Android would report as installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            packageName == AndroidHost.PackageName
                ? new PackageInfo { PackageName = packageName, VersionName = AndroidHost.VersionName, VersionCode = AndroidHost.VersionCode }
                : throw new NameNotFoundException(packageName);
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object, IParcelable
    {
        readonly string _text;
        readonly System.Uri _uri;

        Uri(string text)
        {
            _text = text;
            System.Uri.TryCreate(text, UriKind.Absolute, out _uri);
        }

        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public string Scheme => _uri?.Scheme ?? (_text.IndexOf(':') is var i && i > 0 ? _text.Substring(0, i) : null);
        // As written: System.Uri lowercases host names, Android keeps them (content authorities are case-sensitive).
        public string Authority => _uri == null || _uri.Authority.Length == 0 ? null : System.Text.RegularExpressions.Regex.Match(_text, "^[^:/?#]+://([^/?#]*)").Groups[1].Value;
        public string Host => _uri == null || _uri.Host.Length == 0 ? null : _uri.Host;
        public string Path => _uri == null ? _text : _uri.IsFile || _uri.AbsolutePath.StartsWith("/") ? System.Uri.UnescapeDataString(_uri.AbsolutePath) : null;
        public string Query => _uri == null || _uri.Query.Length == 0 ? null : System.Uri.UnescapeDataString(_uri.Query.Substring(1));
        public IList<string> PathSegments => (Path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
        public string LastPathSegment => PathSegments.LastOrDefault();

        public string GetQueryParameter(string key) =>
            _uri?.Query.TrimStart('?').Split('&').Select(p => p.Split('=', 2)).Where(p => System.Uri.UnescapeDataString(p[0]) == key)
                .Select(p => p.Length > 1 ? System.Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "").FirstOrDefault();

        public override string ToString() => _text;
        public override bool Equals(object obj) => obj is Uri u && u._text == _text;
        public override int GetHashCode() => _text.GetHashCode();
    }
}

namespace Android.Database
{
    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged() { }
        public virtual void OnInvalidated() { }
    }

    public interface ICursor : IDisposable
    {
        int Count { get; }
        int Position { get; }
        string[] GetColumnNames();
        int GetColumnIndex(string columnName);
        bool MoveToFirst();
        bool MoveToNext();
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        void Close();
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] _columns;
        readonly List<Java.Lang.Object[]> _rows = new List<Java.Lang.Object[]>();
        public MatrixCursor(string[] columnNames) { _columns = columnNames; }
        public void AddRow(Java.Lang.Object[] columnValues) => _rows.Add(columnValues);
        public int Count => _rows.Count;
        public int Position { get; private set; } = -1;
        public string[] GetColumnNames() => _columns;
        public int GetColumnIndex(string columnName) => Array.IndexOf(_columns, columnName);
        public bool MoveToFirst() { Position = 0; return _rows.Count > 0; }
        public bool MoveToNext() { if (Position < _rows.Count) Position++; return Position < _rows.Count; }
        /// <summary>
        /// Reading before MoveToFirst or after the last row throws ArgumentOutOfRangeException
        /// here; Android throws CursorIndexOutOfBoundsException.
        /// </summary>
        public string GetString(int columnIndex) => _rows[Position][columnIndex]?.ToString();
        public long GetLong(int columnIndex) => Convert.ToInt64(_rows[Position][columnIndex]?.Value ?? 0L);
        public void Close() { }
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public static class MediaColumns
        {
            public const string DisplayName = "_display_name";
            public const string Size = "_size";
        }
    }
}

namespace Android.Security
{
    public sealed class KeyPairGeneratorSpec : Java.Lang.Object, Java.Security.Spec.IAlgorithmParameterSpec
    {
        public string Alias { get; private set; }
        public Javax.Security.Auth.X500.X500Principal Subject { get; private set; }
        public Java.Math.BigInteger SerialNumber { get; private set; }
        public Java.Util.Date StartDate { get; private set; }
        public Java.Util.Date EndDate { get; private set; }

        public sealed class Builder : Java.Lang.Object
        {
            readonly KeyPairGeneratorSpec _spec = new KeyPairGeneratorSpec();
            /// <summary>
            /// The context is ignored here; Android's Builder throws NullPointerException for a
            /// null context.
            /// </summary>
            public Builder(Context context) { }
            public Builder SetAlias(string alias) { _spec.Alias = alias; return this; }
            public Builder SetSubject(Javax.Security.Auth.X500.X500Principal subject) { _spec.Subject = subject; return this; }
            public Builder SetSerialNumber(Java.Math.BigInteger serialNumber) { _spec.SerialNumber = serialNumber; return this; }
            public Builder SetStartDate(Java.Util.Date startDate) { _spec.StartDate = startDate; return this; }
            public Builder SetEndDate(Java.Util.Date endDate) { _spec.EndDate = endDate; return this; }

            /// <summary>
            /// A missing value throws a plain Java.Lang.Exception here, whereas Android throws
            /// IllegalArgumentException.
            /// </summary>
            public KeyPairGeneratorSpec Build() =>
                _spec.Alias == null || _spec.Subject == null || _spec.SerialNumber == null || _spec.StartDate == null || _spec.EndDate == null
                    ? throw new Java.Lang.Exception("KeyPairGeneratorSpec: alias, subject, serial number and dates are required")
                    : _spec;
        }
    }
}

namespace Android.Util
{
    // The attributes of one layout element. Names carry the element's own namespace prefix ("android:id",
    // "local:MvxBind"); GetAttributeValue(namespaceUri, name) looks up by namespace URI as Android does.
    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceUri, string name);
        int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue);
        IReadOnlyDictionary<string, string> Attributes { get; }
    }

    internal sealed class XmlAttributeSet : IAttributeSet
    {
        readonly List<XAttribute> _attrs;
        public XmlAttributeSet(XElement e)
        {
            _attrs = e.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
            Attributes = _attrs.ToDictionary(a => Prefixed(e, a), a => a.Value);
        }

        static string Prefixed(XElement e, XAttribute a) =>
            a.Name.Namespace == XNamespace.None ? a.Name.LocalName : e.GetPrefixOfNamespace(a.Name.Namespace) + ":" + a.Name.LocalName;

        public IReadOnlyDictionary<string, string> Attributes { get; }
        public int AttributeCount => _attrs.Count;
        public string GetAttributeName(int index) => Attributes.Keys.ElementAt(index);
        public string GetAttributeValue(int index) => _attrs[index].Value;
        public string GetAttributeValue(string namespaceUri, string name) => (string)_attrs.FirstOrDefault(a => a.Name == XName.Get(name, namespaceUri ?? ""));
        public int GetAttributeResourceValue(string namespaceUri, string attribute, int defaultValue) =>
            AppResources.RefId(GetAttributeValue(namespaceUri, attribute)) is var id && id != 0 ? id : defaultValue;

        // Value of an attribute by local name in any namespace (app attributes may use any prefix).
        internal string Local(string name) => (string)_attrs.FirstOrDefault(a => a.Name.LocalName == name);
    }

    public static class Log
    {
        /// <summary>
        /// Always returns 0 here; Android returns the number of bytes written.
        /// </summary>
        static int Write(char level, string tag, string msg) { System.Diagnostics.Trace.WriteLine($"{level}/{tag}: {msg}"); return 0; }
        public static int Debug(string tag, string msg) => Write('D', tag, msg);
        public static int Info(string tag, string msg) => Write('I', tag, msg);
        public static int Warn(string tag, string msg) => Write('W', tag, msg);
        public static int Error(string tag, string msg) => Write('E', tag, msg);
    }
}
