// Stand-in for Mono.Android: Android.Content.Res and Android.Graphics. Resources are read from the app's
// Resources/ folder beside the binaries (layout/, menu/, values/, anim/ ...); ids come from the app's designer class,
// found through [assembly: Android.Runtime.ResourceDesigner(..., IsApplication = true)].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Graphics;
using Android.Runtime;
using Android.Util;

namespace Android.Content.Res
{
    internal static class AppResources
    {
        static readonly object Lock = new object();
        static readonly Dictionary<string, XElement> XmlCache = new Dictionary<string, XElement>();
        static Dictionary<int, (bool Fw, string Type, string Name)> _byId;
        static Dictionary<(bool Fw, string Type, string Name), int> _byName;
        static Dictionary<(string Type, string Name), string> _values;
        static Type _designer;
        static int _assemblyCount = -1, _nextId = 0x7f7f0000;
        static bool _building;

        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void Reset()
        {
            lock (Lock) { _designer = null; _byId = null; _byName = null; _values = null; _assemblyCount = -1; XmlCache.Clear(); }
        }

        internal static Type Designer { get { Ensure(); return _designer; } }

        static void Ensure()
        {
            lock (Lock)
            {
                if (_building || _designer != null) return;
                var assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
                if (AndroidHost.AppAssembly != null && !assemblies.Contains(AndroidHost.AppAssembly)) assemblies.Add(AndroidHost.AppAssembly);
                if (_byId != null && assemblies.Count == _assemblyCount) return;
                _assemblyCount = assemblies.Count;
                _building = true;
                try
                {
                    var byId = new Dictionary<int, (bool, string, string)>();
                    var byName = new Dictionary<(bool, string, string), int>();
                    foreach (var a in assemblies)
                        foreach (var attr in a.GetCustomAttributes<ResourceDesignerAttribute>())
                            if (attr.IsApplication && a.GetType(attr.FullName) is { } t) _designer = t;
                    Read(typeof(Android.Resource), true, byId, byName);
                    if (_designer != null) Read(_designer, false, byId, byName);
                    _byId = byId;
                    _byName = byName;
                }
                finally { _building = false; }
            }
        }

        static void Read(Type designer, bool fw, Dictionary<int, (bool, string, string)> byId, Dictionary<(bool, string, string), int> byName)
        {
            foreach (var nested in designer.GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (nested.Name == "Styleable") continue;
                var type = TypeName(nested.Name);
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    if (f.FieldType != typeof(int)) continue;
                    int id = f.IsLiteral ? (int)f.GetRawConstantValue() : (int)f.GetValue(null);
                    byId[id] = (fw, type, f.Name);
                    byName[(fw, type, f.Name)] = id;
                }
            }
        }

        static string TypeName(string designerClass) => designerClass switch
        {
            "Attribute" => "attr", "Animation" => "anim", "Dimension" => "dimen", "Boolean" => "bool", _ => designerClass.ToLowerInvariant()
        };

        internal static int Id(string type, string name, bool fw = false)
        {
            Ensure();
            lock (Lock) return _byName != null && _byName.TryGetValue((fw, type, name.Replace('.', '_')), out var id) ? id : 0;
        }

        internal static (bool Fw, string Type, string Name)? Entry(int id)
        {
            Ensure();
            lock (Lock) return _byId != null && _byId.TryGetValue(id, out var e) ? e : null;
        }

        // "@+id/x", "@id/x", "@android:id/x", "@layout/x" ... to an id; a new "@+id" unknown to the designer gets one.
        internal static int RefId(string value)
        {
            if (value == null || !value.StartsWith("@") || !value.Contains('/')) return 0;
            bool create = value.StartsWith("@+");
            var body = value.Substring(create ? 2 : 1);
            bool fw = body.StartsWith("android:");
            if (fw) body = body.Substring(8);
            var parts = body.Split('/', 2);
            int id = Id(parts[0], parts[1], fw);
            if (id != 0 || !create || fw || parts[0] != "id") return id;
            lock (Lock)
            {
                id = _nextId++;
                _byId ??= new Dictionary<int, (bool, string, string)>();
                _byName ??= new Dictionary<(bool, string, string), int>();
                _byId[id] = (false, "id", parts[1]);
                _byName[(false, "id", parts[1])] = id;
                return id;
            }
        }

        static Dictionary<(string, string), string> Values()
        {
            lock (Lock)
            {
                if (_values != null) return _values;
                var values = new Dictionary<(string, string), string>();
                var dir = Path.Combine(Folder, "values");
                if (Directory.Exists(dir))
                    foreach (var file in Directory.GetFiles(dir, "*.xml"))
                        foreach (var e in XDocument.Load(file).Root.Elements())
                        {
                            var type = e.Name.LocalName == "item" ? (string)e.Attribute("type") : e.Name.LocalName;
                            var name = (string)e.Attribute("name");
                            if (type != null && name != null) values[(type, name.Replace('.', '_'))] = type == "string" ? Unescape(e.Value) : e.Value.Trim();
                        }
                return _values = values;
            }
        }

        static string Unescape(string s)
        {
            s = s.Trim();
            if (s.Length > 1 && s[0] == '"' && s[^1] == '"') s = s.Substring(1, s.Length - 2);
            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c);
            }
            return sb.ToString();
        }

        internal static string Value(string type, string name) => Values().TryGetValue((type, name.Replace('.', '_')), out var v) ? v : null;

        internal static string Value(int id, string type)
        {
            var e = Entry(id);
            if (e == null || e.Value.Type != type) throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
            // Framework entries never have a value here, so GetString or GetColor on an
            // Android.Resource id throws NotFoundException in this stub, whereas Android returns
            // the framework's own text or color.
            var v = e.Value.Fw ? null : Value(type, e.Value.Name);
            return v ?? throw new Resources.NotFoundException("Resource " + type + "/" + e.Value.Name + " has no value");
        }

        // Layout/attribute text: "@string/x" and other value references are resolved, literals are kept.
        internal static string ResolveString(string value, int depth = 0)
        {
            if (value == null || !value.StartsWith("@") || !value.Contains('/') || value.StartsWith("@android:") || depth > 8) return value;
            var parts = value.Substring(value.StartsWith("@+") ? 2 : 1).Split('/', 2);
            var v = Value(parts[0], parts[1]);
            return v == null ? value : ResolveString(v, depth + 1);
        }

        internal static Color ResolveColor(string value)
        {
            var v = ResolveString(value);
            return v switch
            {
                "@android:color/white" => Color.White,
                "@android:color/black" => Color.Black,
                "@android:color/transparent" => Color.Transparent,
                _ => Color.ParseColor(v)
            };
        }

        // The XML file of a layout, menu or animation resource (file names matched without regard to case).
        internal static XElement Xml(int id, string type)
        {
            var e = Entry(id);
            if (e == null || e.Value.Type != type) throw new Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " is not a " + type);
            var dir = Path.Combine(Folder, type);
            var file = Directory.Exists(dir)
                ? Directory.GetFiles(dir, "*.xml").FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), e.Value.Name, StringComparison.OrdinalIgnoreCase))
                : null;
            if (file == null) throw new Resources.NotFoundException("File res/" + type + "/" + e.Value.Name + ".xml not found");
            lock (Lock) return XmlCache.TryGetValue(file, out var x) ? x : XmlCache[file] = XDocument.Load(file).Root;
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; } = Java.Util.Locale.Default;
    }

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException() { }
            public NotFoundException(string name) : base(name) { }
        }

        public Configuration Configuration => new Configuration();
        public string GetString(int id) => AppResources.Value(id, "string");
        /// <summary>
        /// Uses .NET composite formatting, so "{0}" placeholders are filled and Java-style "%s" or
        /// "%1$d" stay as literal text, whereas Android's getString formats with Java's
        /// String.format.
        /// </summary>
        public string GetString(int id, params object[] formatArgs) => string.Format(GetString(id), formatArgs);
        public Color GetColor(int id) => AppResources.ResolveColor(AppResources.Value(id, "color"));

        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (name.StartsWith("@")) name = name.Substring(1);
            bool fw = defPackage == "android";
            int colon = name.IndexOf(':');
            if (colon >= 0) { fw = name.Substring(0, colon) == "android"; name = name.Substring(colon + 1); }
            int slash = name.IndexOf('/');
            if (slash >= 0) { defType = name.Substring(0, slash); name = name.Substring(slash + 1); }
            return defType == null ? 0 : AppResources.Id(defType, name, fw);
        }

        public string GetResourceEntryName(int resid) => AppResources.Entry(resid)?.Name ?? throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));

        public string GetResourceName(int resid)
        {
            var e = AppResources.Entry(resid) ?? throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));
            return (e.Fw ? "android" : AndroidHost.PackageName) + ":" + e.Type + "/" + e.Name;
        }
    }

    // Values of the attributes a styleable names, read from the element's attribute set.
    public class TypedArray : Java.Lang.Object
    {
        readonly IAttributeSet _set;
        readonly int[] _attrs;
        internal TypedArray(IAttributeSet set, int[] attrs) { _set = set; _attrs = attrs ?? Array.Empty<int>(); }

        public int Length() => _attrs.Length;

        string Raw(int index)
        {
            if (index < 0 || index >= _attrs.Length || _set is not XmlAttributeSet set) return null;
            var e = AppResources.Entry(_attrs[index]);
            return e == null ? null : set.Local(e.Value.Name);
        }

        public string GetString(int index) => AppResources.ResolveString(Raw(index));
        public int GetResourceId(int index, int defValue) => AppResources.RefId(Raw(index)) is var id && id != 0 ? id : defValue;
        public bool GetBoolean(int index, bool defValue) => bool.TryParse(AppResources.ResolveString(Raw(index)), out var b) ? b : defValue;
        /// <summary>
        /// Does nothing in this stub, so the array stays usable afterwards, while Android's
        /// TypedArray throws once a recycled instance is used again.
        /// </summary>
        public void Recycle() { }
    }

    // The app's assets: the Assets/ folder beside the binaries.
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager Instance = new AssetManager();
        internal static string Folder => Path.Combine(AppContext.BaseDirectory, "Assets");
        internal static bool Exists(string fileName) => File.Exists(Path.Combine(Folder, fileName ?? ""));

        public Stream Open(string fileName) =>
            Exists(fileName) ? File.OpenRead(Path.Combine(Folder, fileName)) : throw new Java.IO.FileNotFoundException(fileName);
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { A = (byte)(argb >> 24); R = (byte)(argb >> 16); G = (byte)(argb >> 8); B = (byte)argb; }
        public Color(int r, int g, int b, int a = 255) { A = (byte)a; R = (byte)r; G = (byte)g; B = (byte)b; }
        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);

        // "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB".
        public static Color ParseColor(string colorString)
        {
            // This accepts text without '#' and the short "#RGB" and "#ARGB" forms, while
            // Android's parseColor takes only "#RRGGBB", "#AARRGGBB" and names such as "red",
            // which throw here.
            var hex = colorString?.Trim().TrimStart('#') ?? "";
            if (hex.Length is 3 or 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
            if (hex.Length == 6) hex = "FF" + hex;
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, null, out var v)) throw new ArgumentException("Unknown color: " + colorString);
            return new Color(unchecked((int)v));
        }

        public static implicit operator int(Color c) => c.ToArgb();
        public static explicit operator Color(int argb) => new Color(argb);
        public override string ToString() => "#" + ToArgb().ToString("X8");
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Multiply, Screen }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        public static readonly Typeface Default = new Typeface(null, TypefaceStyle.Normal);
        internal Typeface(string asset, TypefaceStyle style) { Asset = asset; Style = style; }
        public string Asset { get; }
        public TypefaceStyle Style { get; }

        public static Typeface CreateFromAsset(Content.Res.AssetManager mgr, string path) =>
            Content.Res.AssetManager.Exists(path) ? new Typeface(path, TypefaceStyle.Normal) : throw new Java.Lang.RuntimeException("Font asset not found " + path);
    }

    public class Bitmap : Java.Lang.Object { }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Color? ColorFilter { get; private set; }
        public PorterDuff.Mode ColorFilterMode { get; private set; }
        /// <summary>
        /// Only records the filter so it can be read back, and nothing is drawn in this stub,
        /// unlike Android, where the filter changes how the drawable renders.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { ColorFilter = color; ColorFilterMode = mode; }    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }
}

namespace Android.Graphics.Drawables.Shapes { internal static class NamespaceMarker { } }
