// Stand-in of Mono.Android's Android.Content, Android.Content.PM, Android.Content.Res, Android.OS,
// Android.Net and Android.Provider: contexts, intents and bundles as plain objects; resources and
// assets read from the app's Resources/ and Assets/ folders; storage in the device's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using DeviceStandIn;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public virtual Context ApplicationContext => Device.Application ?? this;
        public string PackageName => AppResources.PackageName;
        public PM.PackageManager PackageManager { get; } = new PM.PackageManager();
        public Res.Resources Resources { get; } = new Res.Resources();
        public Res.AssetManager Assets { get; } = new Res.AssetManager();
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public Java.IO.File CacheDir => Device.Folder("cache");
        public Java.IO.File FilesDir => Device.Folder("files");
        public Java.IO.File GetExternalFilesDir(string type) => Device.Folder(type == null ? "external/files" : "external/files/" + type);
        public PM.Permission CheckSelfPermission(string permission) => Device.IsGranted(permission) ? PM.Permission.Granted : PM.Permission.Denied;
        public string GetString(int resId) => Resources.GetString(resId);
        public Color GetColor(int id) => Resources.GetColor(id);
        public Drawable GetDrawable(int id) => Resources.GetDrawable(id);
        /// <summary>
        /// The list gets one default color taken from GetColor. Android loads the resource itself,
        /// which may be a selector with a different color for each state.
        /// </summary>
        public Res.ColorStateList GetColorStateList(int id) => Res.ColorStateList.ValueOf(Resources.GetColor(id));
        public virtual void StartActivity(Intent intent) => Device.StartActivity(this, intent, -1);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
    }

    public class ContextWrapper : Context { }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionInsert = "android.intent.action.INSERT";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionCall = "android.intent.action.CALL";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, System.Type type) { Component = type; }

        /// <summary>The activity type this intent starts (null for an implicit intent).</summary>
        public System.Type Component { get; set; }
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public List<string> Categories { get; } = new List<string>();
        Bundle _extras;
        public Bundle Extras => _extras == null ? null : new Bundle(_extras);
        Bundle Put(string name, object value) { (_extras ??= new Bundle()).Values[name] = value; return _extras; }

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Put(ExtraIntent, target);
            chooser.Put(ExtraTitle, title);
            return chooser;
        }

        public bool HasCategory(string category) => Categories.Contains(category);
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public bool HasExtra(string name) => _extras != null && _extras.Values.ContainsKey(name);
        public object GetExtra(string name) => _extras != null && _extras.Values.TryGetValue(name, out var v) ? v : null;
        /// <summary>
        /// Any stored value comes back as its ToString text. Android's getStringExtra gives null
        /// when the stored value is not a string.
        /// </summary>
        public string GetStringExtra(string name) => GetExtra(name)?.ToString();
        public bool GetBooleanExtra(string name, bool defaultValue) => GetExtra(name) is bool b ? b : defaultValue;
        public int GetIntExtra(string name, int defaultValue) => GetExtra(name) is int i ? i : defaultValue;
        public IParcelable GetParcelableExtra(string name) => GetExtra(name) as IParcelable;
        public IParcelable[] GetParcelableArrayExtra(string name) => (GetExtra(name) as IEnumerable<IParcelable>)?.ToArray();
        public Intent PutExtra(string name, string value) { Put(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Put(name, value); return this; }
        public Intent PutExtra(string name, int value) { Put(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { Put(name, value); return this; }
        public Intent PutExtras(Bundle extras) { foreach (var kv in extras.Values) Put(kv.Key, kv.Value); return this; }
        /// <summary>
        /// The list is stored as an array, so GetParcelableArrayExtra reads it back. On Android it
        /// stays an ArrayList, which only getParcelableArrayListExtra returns.
        /// </summary>
        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) { Put(name, value.ToArray()); return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        /// <summary>
        /// The package is ignored and the intent is left unchanged, unlike Android, which limits
        /// resolution to that package.
        /// </summary>
        public Intent SetPackage(string packageName) => this;
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        public string Action { get; }
        public IntentFilter(string action) { Action = action; }
    }

    public class ContentValues : Java.Lang.Object, IParcelable
    {
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();
        public void Put(string key, string value) => Values[key] = value;
        public void Put(string key, byte[] value) => Values[key] = value;
        public override string ToString() =>
            string.Join(" ", Values.Select(kv => $"{kv.Key}={(kv.Value is byte[] b ? $"<{b.Length} bytes>" : kv.Value)}"));
    }

    /// <summary>Content URIs are files of the device (file:// URIs and what Insert hands out).</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public Android.Net.Uri Insert(Android.Net.Uri url, ContentValues values) => Device.InsertContent(url, values);
        public Stream OpenOutputStream(Android.Net.Uri uri)
        {
            var path = Device.PathOf(uri);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            return new FileStream(path, FileMode.Create, FileAccess.Write);
        }
        public Stream OpenInputStream(Android.Net.Uri uri) => File.OpenRead(Device.PathOf(uri));
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1, GrantWriteUriPermission = 2, SingleTop = 0x20000000,
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }
    [Flags] public enum PackageInfoFlags { None = 0, MatchDefaultOnly = 0x10000 }

    public class ResolveInfo : Java.Lang.Object { }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The apps that would take an intent: the camera unless the device lacks one; one app for anything else.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            intent.Action == Android.Provider.MediaStore.ActionImageCapture && Device.Lacks("camera") ? new List<ResolveInfo>() : new List<ResolveInfo> { new ResolveInfo() };

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { VersionName = AppResources.VersionName };
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; set; }
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's Assets folder.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName) => File.OpenRead(System.IO.Path.Combine(AppResources.AssetsDir, fileName));
    }

    public class ColorStateList : Java.Lang.Object
    {
        public Color DefaultColor { get; }
        ColorStateList(Color color) { DefaultColor = color; }
        public static ColorStateList ValueOf(Color color) => new ColorStateList(color);
    }

    /// <summary>The app's Resources folder, looked up by the names of CardsAndroid.Resource's constants.</summary>
    public class Resources : Java.Lang.Object
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
        public Color GetColor(int id) => AppResources.Color(id);
        public string GetString(int id) => AppResources.String(id);
        public Drawable GetDrawable(int id) => AppResources.Drawable(id);
        public Stream OpenRawResource(int id) => File.OpenRead(AppResources.File("raw", id));
        public int GetIdentifier(string name, string defType, string defPackage) =>
            defPackage == "android" ? 0 : AppResources.IdOf(defType, name);
        /// <summary>
        /// Always 0 for any id. Android returns the dimension's pixel size, or throws
        /// NotFoundException for an unknown id.
        /// </summary>
        public int GetDimensionPixelSize(int id) => 0;

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

}

namespace Android.OS
{
    public interface IParcelable { }
    public interface IBinder { }

    public class Bundle : Java.Lang.Object
    {
        public Dictionary<string, object> Values { get; }
        public Bundle() { Values = new Dictionary<string, object>(); }
        public Bundle(Bundle b) { Values = new Dictionary<string, object>(b.Values); }
        /// <summary>
        /// A value that is not a string is returned as its text here. Android's getString gives
        /// null on a type mismatch.
        /// </summary>
        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v?.ToString() : null;
        public void PutString(string key, string value) => Values[key] = value;
        public void PutInt(string key, int value) => Values[key] = value;
        public void PutBoolean(string key, bool value) => Values[key] = value;
        public override string ToString() => string.Join(" ", Values.Select(kv => $"{kv.Key}={kv.Value}"));
    }

    public enum BuildVersionCodes
    {
        Base = 1, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, SV2 = 32, Tiramisu = 33,
        UpsideDownCake = 34,
    }

    public static class Build
    {
        /// <summary>
        /// Manufacturer, Model and VERSION.Release are fixed strings. On Android they describe the
        /// device, and here Release stays "14" whatever Device.SdkInt reports.
        /// </summary>
        public static string Manufacturer => "StandIn";
        public static string Model => "Device";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => Device.SdkInt;
            public static string Release => "14";
        }
    }

    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public const string DirectoryDcim = "DCIM";
        public const string DirectoryPictures = "Pictures";
        /// <summary>
        /// Always reports mounted, while Android reports the storage's actual state.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => Device.Folder(type);
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        readonly string _text;
        Uri(string text) { _text = text; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));
        public string Scheme => _text.Contains(':') ? _text.Substring(0, _text.IndexOf(':')) : null;
        public string Path
        {
            get
            {
                if (Scheme == "file") return System.Uri.UnescapeDataString(_text.Substring("file://".Length));
                return System.Uri.TryCreate(_text, UriKind.Absolute, out var u) ? System.Uri.UnescapeDataString(u.AbsolutePath) : _text;
            }
        }
        public string SchemeSpecificPart => Scheme == null ? _text : _text.Substring(Scheme.Length + 1);
        public override string ToString() => _text;
        public override bool Equals(object obj) => obj is Uri u && u._text == _text;
        public override int GetHashCode() => _text.GetHashCode();
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }

    public static class ContactsContract
    {
        public static class RawContacts
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/raw_contacts");
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public interface IMediaColumns
        {
            public const string DisplayName = "_display_name";
            public const string MimeType = "mime_type";
            public const string RelativePath = "relative_path";
        }

        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/images/media");
            }
        }
    }
}
