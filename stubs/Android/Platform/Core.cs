// Stand-in of Mono.Android's Java bridge types (Java.Lang, Java.IO, Java.Util, Org.Json), the Android
// root (Manifest) and Android.Runtime: plain .NET objects, files are the device's files.
using System;
using System.Collections;
using System.Linq;

namespace Java.Lang
{
    public interface ICharSequence : System.Collections.Generic.IEnumerable<char>
    {
        int Length();
    }

    public class Object : IDisposable
    {
        public Class Class => new Class(GetType());
        public virtual void Dispose() { }
    }

    public class Class : Object
    {
        public System.Type Type { get; }
        public Class(System.Type type) { Type = type; }
        /// <summary>The Java name: lower-case package, then the class name.</summary>
        public string CanonicalName => Type.Namespace?.ToLowerInvariant() + "." + Type.Name;
        public Reflect.Field[] GetDeclaredFields() =>
            Type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly)
                .Select(f => new Reflect.Field(f)).ToArray();
    }
}

namespace Java.Lang.Reflect
{
    public class Field : Java.Lang.Object
    {
        readonly System.Reflection.FieldInfo _field;
        public Field(System.Reflection.FieldInfo field) { _field = field; }
        public Java.Lang.Class Type => new Java.Lang.Class(_field.FieldType);
        public bool Accessible { get; set; }
        public Java.Lang.Object Get(Java.Lang.Object obj) => _field.GetValue(obj) as Java.Lang.Object;
    }
}

namespace Java.IO
{
    /// <summary>A path on the device (a file or a folder of the machine's file system).</summary>
    public class File : Java.Lang.Object
    {
        public File(string pathname) { Path = pathname; }
        public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public bool Mkdir()
        {
            if (Exists()) return false;
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }
        public override string ToString() => Path;
    }

    /// <summary>An I/O failure reported by a platform service (the geocoder's "Service not Available").</summary>
    public class IOException : System.Exception
    {
        public IOException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        public string Language { get; }
        Locale(string language) { Language = language; }
        public static Locale Default => new Locale(System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
    }
}

namespace Org.Json
{
    /// <summary>A JSON object made from a dictionary (only what analytics calls pass).</summary>
    public class JSONObject : Java.Lang.Object
    {
        readonly IDictionary _values;
        public JSONObject(IDictionary copyFrom) { _values = copyFrom; }
        public override string ToString() =>
            "{" + string.Join(",", _values.Keys.Cast<object>().Select(k => $"\"{k}\":\"{_values[k]}\"")) + "}";
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessMockLocation = "android.permission.ACCESS_MOCK_LOCATION";
            public const string Camera = "android.permission.CAMERA";
            public const string ReadMediaImages = "android.permission.READ_MEDIA_IMAGES";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteContacts = "android.permission.WRITE_CONTACTS";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }
}

// Namespaces the code names in `using` lines only.
namespace Android.Database { internal class Unused { } }
namespace Android.Media.TV { internal class Unused { } }
namespace Android.OS.Strictmode { internal class Unused { } }
