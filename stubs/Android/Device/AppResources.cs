// Stand-in of Android's resource system and layout inflater: the app's Resources/ and Assets/ folders
// (copied next to its binaries, else found in CardsAndroid) looked up by the names of the constants
// of the app's generated Resource class, and views made from Resources/layout/*.xml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace DeviceStandIn
{
    public static class AppResources
    {
        static Assembly _app;
        static Dictionary<string, Dictionary<string, int>> _byName;
        static Dictionary<int, (string Kind, string Name)> _byId;
        static Dictionary<string, string> _values;
        static string _resDir, _assetsDir;

        /// <summary>The app's assembly (the one holding its generated Resource class).</summary>
        public static Assembly AppAssembly
        {
            get => _app ??= AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && FindResourceClass(a) != null);
            set { _app = value; _byName = null; _byId = null; }
        }

        static Type FindResourceClass(Assembly a)
        {
            try { return a.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null && t.GetNestedType("Layout") != null); }
            catch (ReflectionTypeLoadException) { return null; }
        }

        static void Load()
        {
            if (_byName != null) return;
            var byName = new Dictionary<string, Dictionary<string, int>>();
            var byId = new Dictionary<int, (string, string)>();
            var resource = AppAssembly == null ? null : FindResourceClass(AppAssembly);
            foreach (var nested in resource?.GetNestedTypes() ?? Type.EmptyTypes)
            {
                var kind = nested.Name == "Dimension" ? "dimen" : nested.Name == "Attribute" ? "attr" : nested.Name.ToLowerInvariant();
                var names = byName[kind] = new Dictionary<string, int>();
                foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                {
                    var value = (int)f.GetValue(null);
                    names[f.Name] = value;
                    byId.TryAdd(value, (kind, f.Name));
                }
            }
            _byId = byId;
            _byName = byName;
        }

        static string FindFolder(string name)
        {
            var local = Path.Combine(AppContext.BaseDirectory, name);
            if (Directory.Exists(local)) return local;
            foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, "CardsAndroid", name);
                    if (Directory.Exists(candidate)) return candidate;
                }
            return local;
        }

        public static string ResDir => _resDir ??= FindFolder("Resources");
        public static string AssetsDir => _assetsDir ??= FindFolder("Assets");

        static XDocument Manifest
        {
            get
            {
                var path = new[] { Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml"), Path.Combine(Path.GetDirectoryName(ResDir) ?? "", "Properties", "AndroidManifest.xml") }
                    .FirstOrDefault(System.IO.File.Exists);
                return path == null ? null : XDocument.Load(path);
            }
        }

        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        public static string PackageName => (string)Manifest?.Root?.Attribute("package") ?? AppAssembly?.GetName().Name?.ToLowerInvariant();
        public static string VersionName => (string)Manifest?.Root?.Attribute(AndroidNs + "versionName") ?? AppAssembly?.GetName().Version?.ToString(3) ?? "1.0";

        /// <summary>The value of a resource constant (0 when the app has no such resource).</summary>
        public static int IdOf(string kind, string name)
        {
            Load();
            return _byName.TryGetValue(kind, out var names) && names.TryGetValue(name, out var id) ? id : 0;
        }

        /// <summary>"@+id/x", "@id/x", "@menu/x", "@drawable/x" → the constant's value.</summary>
        public static int IdOfReference(string reference)
        {
            if (reference == null || !reference.StartsWith("@")) return 0;
            var parts = reference.TrimStart('@', '+').Split('/');
            return parts.Length == 2 ? IdOf(parts[0], parts[1]) : 0;
        }

        /// <summary>"kind/name" of a resource constant's value, or null.</summary>
        public static string Name(int id)
        {
            Load();
            return _byId.TryGetValue(id, out var r) ? r.Kind + "/" + r.Name : null;
        }

        /// <summary>The name of a value among the constants of one kind ("id", "layout", …), or null.</summary>
        public static string NameIn(string kind, int id)
        {
            Load();
            return _byName.TryGetValue(kind, out var names) ? names.FirstOrDefault(kv => kv.Value == id).Key : null;
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                var values = new Dictionary<string, string>();
                var dir = Path.Combine(ResDir, "values");
                if (Directory.Exists(dir))
                    foreach (var file in Directory.GetFiles(dir, "*.xml"))
                        foreach (var e in XDocument.Load(file).Root.Elements().Where(e => e.Attribute("name") != null))
                            values[e.Name.LocalName.Replace("item", (string)e.Attribute("type") ?? "item") + "/" + (string)e.Attribute("name")] = e.Value;
                return _values = values;
            }
        }

        /// <summary>A text as written in XML: "@string/x" is looked up, escapes are undone.</summary>
        public static string Text(string raw)
        {
            if (raw == null) return null;
            if (raw.StartsWith("@") && !raw.StartsWith("@android:"))
                return Values.TryGetValue(raw.Substring(1), out var v) ? Text(v) : raw;
            return raw.Replace("\\n", "\n").Replace("\\'", "'").Replace("\\\"", "\"");
        }

        /// <summary>The value text of a values/ resource (a string, a colour, …) by its constant.</summary>
        public static string String(int id)
        {
            var name = Name(id);
            if (name != null && Values.TryGetValue(name, out var v)) return Text(v);
            throw new Android.Content.Res.Resources.NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        public static Color Color(int id)
        {
            var name = Name(id);
            if (name == null || !Values.TryGetValue(name, out var v))
                throw new Android.Content.Res.Resources.NotFoundException("Color resource ID #0x" + id.ToString("x"));
            while (v.StartsWith("@") && Values.TryGetValue(v.TrimStart('@'), out var next)) v = next;
            return Android.Graphics.Color.ParseColor(v.Trim());
        }

        /// <summary>The file of a resource (Resources/kind*/name.*), or null.</summary>
        public static string File(string kind, int id)
        {
            var name = NameIn(kind, id) ?? Name(id)?.Split('/')[1];
            if (name == null || !Directory.Exists(ResDir)) return null;
            return Directory.GetDirectories(ResDir, kind + "*").OrderBy(d => d.Length)
                .SelectMany(d => Directory.GetFiles(d, name + ".*")).FirstOrDefault();
        }

        public static string ImageFile(int id)
        {
            var kind = Name(id)?.Split('/')[0];
            var file = kind == null ? null : File(kind, id);
            return file != null && new[] { ".png", ".jpg", ".jpeg", ".webp", ".gif", ".bmp" }.Contains(Path.GetExtension(file).ToLowerInvariant()) ? file : null;
        }

        /// <summary>A drawable by its constant: a colour, a picture (decoded) or another drawable file.</summary>
        public static Drawable Drawable(int id)
        {
            var name = Name(id);
            if (name == null) throw new Android.Content.Res.Resources.NotFoundException("Drawable resource ID #0x" + id.ToString("x"));
            if (name.StartsWith("color/")) return new ColorDrawable(Color(id));
            var image = ImageFile(id);
            var bitmap = image == null ? null : BitmapFactory.DecodeFile(image);
            return bitmap != null ? new BitmapDrawable(null, bitmap) : new ResourceDrawable(id);
        }
    }

    /// <summary>Makes views from Resources/layout/*.xml: element name → view type, attributes handed to the view.</summary>
    public static class LayoutInflation
    {
        static readonly Dictionary<string, Type> Types = new Dictionary<string, Type>();
        static readonly string[] PlainNamespaces = { "Android.Widget", "Android.Views", "Android.Webkit" };

        public static View Inflate(Context context, int layoutId)
        {
            var path = AppResources.File("layout", layoutId)
                ?? throw new Android.Views.InflateException("No layout file for resource " + (AppResources.Name(layoutId) ?? "#0x" + layoutId.ToString("x")));
            return Build(context, XDocument.Load(path).Root);
        }

        static View Build(Context context, XElement e)
        {
            var attributes = e.Attributes().Where(a => !a.IsNamespaceDeclaration).ToDictionary(
                a => a.Name.NamespaceName switch
                {
                    "http://schemas.android.com/apk/res/android" => "android:",
                    "http://schemas.android.com/apk/res-auto" => "app:",
                    "http://schemas.android.com/tools" => "tools:",
                    _ => ""
                } + a.Name.LocalName, a => a.Value);
            View view;
            if (e.Name.LocalName == "include")
            {
                // Android's include tag also applies the include's layout_* attributes to the
                // included view; this stub carries over only android:id and android:visibility.
                view = Inflate(context, AppResources.IdOfReference(attributes.GetValueOrDefault("layout")));
                if (attributes.ContainsKey("android:id")) view.Id = AppResources.IdOfReference(attributes["android:id"]);
                if (attributes.ContainsKey("android:visibility")) view.ApplyXmlAttributes(attributes.Where(a => a.Key == "android:visibility").ToDictionary(a => a.Key, a => a.Value));
                return view;
            }
            var type = Resolve(e.Name.LocalName, e.HasElements);
            // Android's inflater builds each view through its (Context, AttributeSet) constructor
            // with the parsed attributes. This stub tries the Context-only constructor first and
            // passes a null attribute set otherwise, then hands the attributes over afterwards
            // through ApplyXmlAttributes.
            view = (View)(type.GetConstructor(new[] { typeof(Context) }) is ConstructorInfo c1 ? c1.Invoke(new object[] { context })
                : type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) }) is ConstructorInfo c2 ? c2.Invoke(new object[] { context, null })
                : Activator.CreateInstance(type));
            if (attributes.TryGetValue("android:id", out var id)) view.Id = AppResources.IdOfReference(id);
            view.ApplyXmlAttributes(attributes);
            if (view is ViewGroup group)
                foreach (var child in e.Elements().Where(x => x.Name.LocalName != "requestFocus"))
                    group.AddView(Build(context, child));
            return view;
        }

        static Type Resolve(string element, bool hasChildren)
        {
            lock (Types)
            {
                if (Types.TryGetValue(element, out var known)) return known;
                var dot = element.LastIndexOf('.');
                var simple = element.Substring(dot + 1);
                string Norm(string ns) => (ns ?? "").ToLowerInvariant().Replace(".", "").Replace("com", "");
                var candidates = new[] { typeof(View).Assembly, AppResources.AppAssembly }.Where(a => a != null).Distinct()
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException x) { return x.Types.Where(t => t != null); } })
                    .Where(t => t.Name == simple && typeof(View).IsAssignableFrom(t) && !t.IsAbstract).ToList();
                // Android's inflater throws an InflateException for an element it cannot resolve
                // to a view class. This stub instead falls back to a plain View for a childless
                // element or one named view, or to a FrameLayout for an element with children, and
                // only logs a warning.
                var type = (dot < 0 ? candidates.OrderBy(t => Array.IndexOf(PlainNamespaces, t.Namespace) is int i && i >= 0 ? i : 99).FirstOrDefault()
                        : candidates.FirstOrDefault(t => Norm(t.Namespace) == Norm(element.Substring(0, dot))) ?? candidates.FirstOrDefault())
                    ?? (simple == "view" || !hasChildren ? typeof(View) : typeof(Android.Widget.FrameLayout));
                if (type == typeof(View) && simple != "View" && simple != "view" || type == typeof(Android.Widget.FrameLayout) && simple != "FrameLayout")
                    Serilog.Log.Warning("Layout element {Element} has no view type; inflated as {Type}", element, type.Name);
                return Types[element] = type;
            }
        }
    }
}

namespace Android.Views
{
    public class InflateException : Exception
    {
        public InflateException(string message) : base(message) { }
    }
}
