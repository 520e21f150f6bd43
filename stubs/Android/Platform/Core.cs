// Stand-in of Mono.Android's core types (Java.Lang.Object, Context, Activity, Application, Bundle):
// the skeleton the device stand-in fills in.
namespace Java.Lang
{
    public class Object : System.IDisposable
    {
        public virtual void Dispose() { }
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object { }
    public class ContextWrapper : Context { }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Views
{
    public class ContextThemeWrapper : Android.Content.ContextWrapper { }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
}

namespace Android.App
{
    public class Activity : Android.Views.ContextThemeWrapper { }
    public class Application : Android.Content.ContextWrapper { }
}
