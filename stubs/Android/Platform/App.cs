// Stand-in of Mono.Android's Android.App: activities, the application, dialogs, the platform fragment
// manager and the manifest attributes. The device (DeviceStandIn.Host) runs their lifecycle.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using DeviceStandIn;

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [Flags]
    public enum PendingIntentFlags { Mutable = 0x2000000 }

    public class Application : ContextWrapper
    {
        public Application() { }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        /// <summary>The application context of the running app.</summary>
        public static Context Context => Device.Application;
        public override Context ApplicationContext => this;
        public virtual void OnCreate() { }
    }

    public class Activity : ContextThemeWrapper
    {
        internal View DecorRoot;
        internal bool Created, Resumed, Finishing;

        public Intent Intent { get; set; }
        public Window Window { get; }
        public IWindowManager WindowManager { get; } = new WindowManagerImpl();
        public FragmentManager FragmentManager { get; }
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        internal bool IsDestroyed;
        public bool IsTaskRoot => Host.IsTaskRoot(this);
        public bool IsFinishing => Finishing;

        public Activity()
        {
            Window = new Window(this);
            FragmentManager = new FragmentManager(this);
        }

        /// <summary>The root of the activity's views (what SetContentView set).</summary>
        public View ContentView => Window.Content;

        public virtual void SetContentView(int layoutResID) => Window.Content = LayoutInflater.From(this).Inflate(layoutResID, null, false);
        public virtual void SetContentView(View view) => Window.Content = view;
        public T FindViewById<T>(int id) where T : View => Window.Content?.FindViewById<T>(id);
        public View FindViewById(int id) => Window.Content?.FindViewById(id);

        public override void StartActivity(Intent intent) => Host.StartActivity(this, intent, -1, null);
        public virtual void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, requestCode, null);

        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        public void SetResult(Result resultCode) { ResultCode = resultCode; ResultData = null; }
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public virtual void Finish() => Host.Finish(this);
        public void FinishAffinity() => Host.FinishAffinity(this);
        /// <summary>
        /// Unlike Android, where the return value says whether the task was moved and nonRoot
        /// limits the call to the root activity, this stub ignores nonRoot and always returns true.
        /// </summary>
        public bool MoveTaskToBack(bool nonRoot) { Host.MoveTaskToBack(); return true; }
        readonly int _run = UiThread.CurrentRun;
        /// <summary>Dropped for an activity of an earlier run of the app (that process is gone).</summary>
        public void RunOnUiThread(Action action) { if (_run == UiThread.CurrentRun) UiThread.Run(action); }
        /// <summary>Asks the user; the device answers through OnRequestPermissionsResult (granted unless Device.Denied holds it).</summary>
        public void RequestPermissions(string[] permissions, int requestCode) => Host.RequestPermissions(this, permissions, requestCode, OnRequestPermissionsResult);
        public bool ShouldShowRequestPermissionRationale(string permission) => Device.Denied.Contains(permission);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }
        public virtual void OnBackPressed() => Host.Back(this);

        // Entry points the device calls (the lifecycle callbacks above are protected, as on Android).
        internal void PerformCreate(Bundle state) => OnCreate(state);
        internal void PerformStart() => OnStart();
        internal void PerformResume() { OnResume(); OnPostResume(); }
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        class WindowManagerImpl : Java.Lang.Object, IWindowManager
        {
            public Display DefaultDisplay { get; } = new Display();
        }
    }

    /// <summary>A dialog: shown on the device (Device.OpenDialog) with its title, message, buttons or content view.</summary>
    public class Dialog : Java.Lang.Object
    {
        public const int ButtonPositive = -1, ButtonNegative = -2, ButtonNeutral = -3;
        protected readonly DeviceDialog Shown = new DeviceDialog();
        readonly Dictionary<int, EventHandler<DialogClickEventArgs>> _handlers = new Dictionary<int, EventHandler<DialogClickEventArgs>>();

        public Dialog(Context context) { Context = context; Window = new Window(context); Shown.Owner = this; Shown.OnButton = Press; }
        /// <summary>
        /// The theme resource id is ignored here, while Android styles the dialog with it.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context) { }
        public Context Context { get; }
        public Window Window { get; }
        bool IsShowing => Device.Dialogs.Contains(Shown);
        public bool Cancelable { get; private set; } = true;
        public event EventHandler DismissEvent;

        public void SetContentView(View view) => Window.Content = view;
        public void SetContentView(int layoutResID) => Window.Content = LayoutInflater.From(Context).Inflate(layoutResID, null, false);
        public View FindViewById(int id) => Window.Content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => Window.Content?.FindViewById<T>(id);
        public virtual void SetTitle(string title) => Shown.Title = title;
        public virtual void SetMessage(string message) => Shown.Message = message;
        public void SetCancelable(bool flag) => Cancelable = flag;

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            if (whichButton == ButtonPositive) Shown.Positive = text;
            else if (whichButton == ButtonNegative) Shown.Negative = text;
            else Shown.Neutral = text;
            _handlers[whichButton] = handler;
        }

        public virtual void Show()
        {
            Shown.View = Window.Content;
            Shown.Cancelable = Cancelable;
            Shown.OnCancel = Cancel;
            if (!IsShowing) Device.ShowDialog(Shown);
        }

        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            Device.CloseDialog(Shown);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Here Hide closes the dialog through Dismiss, so DismissEvent fires and the dialog leaves
        /// Device.Dialogs; Android's Hide only hides the window and keeps the dialog for a later
        /// Show.
        /// </summary>
        public void Hide() => Dismiss();
        /// <summary>
        /// Cancel here is the same as Dismiss. On Android, cancelling also sends a cancel notice
        /// before the dismissal, and this stub has no cancel event.
        /// </summary>
        public void Cancel() => Dismiss();

        void Press(string which)
        {
            int code = which == "positive" ? ButtonPositive : which == "negative" ? ButtonNegative : ButtonNeutral;
            Dismiss();
            if (_handlers.TryGetValue(code, out var handler)) handler?.Invoke(this, new DialogClickEventArgs(code));
        }
    }

    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            readonly Context _context;
            readonly List<Action<Dialog>> _steps = new List<Action<Dialog>>();
            public Builder(Context context) { _context = context; }
            Builder Step(Action<Dialog> step) { _steps.Add(step); return this; }
            public Builder SetTitle(string title) => Step(d => d.SetTitle(title));
            public Builder SetMessage(string message) => Step(d => d.SetMessage(message));
            public Builder SetCancelable(bool cancelable) => Step(d => d.SetCancelable(cancelable));
            public Builder SetView(View view) => Step(d => d.SetContentView(view));
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(ButtonPositive, text, handler));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(ButtonNegative, text, handler));
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton(ButtonNeutral, text, handler));
            public AlertDialog Create() { var d = new AlertDialog(_context); Build(d); return d; }
            public AlertDialog Show() { var d = Create(); d.Show(); return d; }
            /// <summary>Applies what was set to a dialog (also for AndroidX's AlertDialog builder).</summary>
            public void Build(Dialog dialog) { foreach (var step in _steps) step(dialog); }
        }
    }

    /// <summary>The platform (deprecated) fragment: only as the base of the map fragment.</summary>
    public class Fragment : Java.Lang.Object
    {
        public string Tag { get; internal set; }
        public Activity Activity { get; internal set; }
        public View View { get; internal set; }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnResume() { }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity _activity;
        internal readonly List<Fragment> Fragments = new List<Fragment>();
        public FragmentManager(Activity activity) { _activity = activity; }
        public Fragment FindFragmentByTag(string tag) => Fragments.Find(f => f.Tag == tag);
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this, _activity);
    }

    /// <summary>The platform FragmentTransaction.</summary>
    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager _manager;
        readonly Activity _activity;
        readonly List<Action> _ops = new List<Action>();
        internal FragmentTransaction(FragmentManager manager, Activity activity) { _manager = manager; _activity = activity; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            _ops.Add(() =>
            {
                fragment.Tag = tag;
                fragment.Activity = _activity;
                _manager.Fragments.Add(fragment);
                fragment.OnCreate(null);
                fragment.View = fragment.OnCreateView(LayoutInflater.From(_activity), _activity.FindViewById<ViewGroup>(containerViewId), null);
                if (fragment.View != null) _activity.FindViewById<ViewGroup>(containerViewId)?.AddView(fragment.View);
                fragment.OnResume();
            });
            return this;
        }

        /// <summary>
        /// Always returns 0. Android returns a negative number when the transaction was not added
        /// to the back stack, and no back stack exists here.
        /// </summary>
        public int Commit() { Device.Post(() => _ops.ForEach(op => op())); return 0; }
    }

    public class PendingIntent : Java.Lang.Object
    {
        public Intent Intent { get; }
        PendingIntent(Intent intent) { Intent = intent; }
        /// <summary>
        /// Context, requestCode and flags are ignored, and each call wraps the given intent in a
        /// new object. Android hands back an existing PendingIntent when the intent and request
        /// code match.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public string Label { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public bool AutoVerify { get; set; }
        public string[] Categories { get; set; }
        public string[] DataSchemes { get; set; }
        public string[] DataHosts { get; set; }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}
