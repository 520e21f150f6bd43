// Stand-in of AndroidX Fragment (Xamarin.AndroidX.Fragment): fragments, their manager and
// transactions (run into their container view, with a back stack) and dialog fragments shown as
// the device's open dialog.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using DeviceStandIn;

namespace AndroidX.Fragment.App
{
    public class FragmentActivity : global::AndroidX.Activity.ComponentActivity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this);
            OnBackPressedDispatcher.Callbacks.Add(SupportFragmentManager.PopBackStackImmediate);
        }

        public FragmentManager SupportFragmentManager { get; }

        protected override void OnCreate(Bundle savedInstanceState) { base.OnCreate(savedInstanceState); SupportFragmentManager.Dispatch(FragmentState.Created); }
        protected override void OnStart()
        {
            base.OnStart();
            SupportFragmentManager.ExecutePendingTransactions();
            SupportFragmentManager.Dispatch(FragmentState.Started);
        }
        protected override void OnPostResume() { base.OnPostResume(); SupportFragmentManager.ExecutePendingTransactions(); SupportFragmentManager.Dispatch(FragmentState.Resumed); }
        protected override void OnPause() { base.OnPause(); SupportFragmentManager.Dispatch(FragmentState.Started); }
        protected override void OnStop() { base.OnStop(); SupportFragmentManager.Dispatch(FragmentState.ViewCreated); }
        protected override void OnDestroy() { base.OnDestroy(); SupportFragmentManager.Dispatch(FragmentState.Initializing); }
    }

    public class Fragment : Java.Lang.Object
    {
        internal int State, ContainerId;
        internal FragmentManager Manager;

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Android.Content.Res.Resources Resources => Activity.Resources;
        public string Tag { get; internal set; }
        /// <summary>The root view OnCreateView returned, while it exists.</summary>
        public View View { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        public string GetString(int resId) => Activity.GetString(resId);
        public void StartActivity(Intent intent) => Activity.StartActivity(intent);
        public bool ShouldShowRequestPermissionRationale(string permission) => Activity.ShouldShowRequestPermissionRationale(permission);
    }

    /// <summary>A fragment's lifecycle steps, in order.</summary>
    internal static class FragmentState
    {
        /// <summary>
        /// AndroidX has more steps than these five, such as attached and activity-created; this
        /// stub's Fragment has no OnAttach or OnActivityCreated.
        /// </summary>
        internal const int Initializing = 0, Created = 1, ViewCreated = 2, Started = 3, Resumed = 4;
    }

    public class FragmentManager : Java.Lang.Object
    {
        const int Initializing = FragmentState.Initializing, Created = FragmentState.Created, ViewCreated = FragmentState.ViewCreated,
            Started = FragmentState.Started, Resumed = FragmentState.Resumed;

        readonly FragmentActivity _host;
        readonly List<Fragment> _added = new List<Fragment>();
        readonly List<FragmentTransaction> _pending = new List<FragmentTransaction>();
        readonly List<FragmentTransaction> _backStack = new List<FragmentTransaction>();
        int _state;
        bool _posted;

        internal FragmentManager(FragmentActivity host) { _host = host; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);
        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            if (_backStack.Count == 0) return false;
            var last = _backStack[^1];
            _backStack.RemoveAt(_backStack.Count - 1);
            last.Reverse();
            return true;
        }

        public bool ExecutePendingTransactions()
        {
            var any = _pending.Count > 0;
            while (_pending.Count > 0)
            {
                var transaction = _pending[0];
                _pending.RemoveAt(0);
                transaction.Run();
                if (transaction.OnBackStack) _backStack.Add(transaction);
            }
            return any;
        }

        internal void Enqueue(FragmentTransaction transaction)
        {
            _pending.Add(transaction);
            if (_posted) return;
            _posted = true;
            Device.Post(() => { _posted = false; ExecutePendingTransactions(); });
        }

        internal void Dispatch(int state)
        {
            _state = state;
            foreach (var fragment in _added.ToList()) MoveTo(fragment, state);
        }

        internal void Add(Fragment fragment, int containerId, string tag)
        {
            fragment.ContainerId = containerId;
            if (tag != null) fragment.Tag = tag;
            fragment.Manager = this;
            fragment.Activity = _host;
            // AndroidX throws when a fragment is already added; here a second add keeps one entry
            // and only moves the fragment to the manager's state.
            if (!_added.Contains(fragment)) _added.Add(fragment);
            MoveTo(fragment, _state);
        }

        /// <summary>Takes a fragment out: kept created (view destroyed) when a back-stack entry may bring it back.</summary>
        internal void Remove(Fragment fragment, bool keep)
        {
            _added.Remove(fragment);
            MoveTo(fragment, keep ? Created : Initializing);
        }

        internal IEnumerable<Fragment> InContainer(int containerId) => _added.Where(f => f.ContainerId == containerId).ToList();

        void MoveTo(Fragment f, int target)
        {
            while (f.State < target)
            {
                switch (f.State)
                {
                    // savedInstanceState is always null: unlike AndroidX, no state is saved or
                    // handed back when a fragment is made again.
                    case Initializing: f.OnCreate(null); break;
                    case Created: CreateView(f); break;
                    case ViewCreated: f.OnStart(); break;
                    case Started: f.OnResume(); break;
                }
                f.State++;
            }
            while (f.State > target)
            {
                switch (f.State)
                {
                    case Resumed: f.OnPause(); break;
                    case Started: f.OnStop(); break;
                    case ViewCreated:
                        f.OnDestroyView();
                        f.View?.Parent?.RemoveView(f.View);
                        f.View = null;
                        break;
                    // Detached: a fragment that is gone has no activity any more.
                    case Created: f.OnDestroy(); f.Activity = null; break;
                }
                f.State--;
            }
        }

        void CreateView(Fragment f)
        {
            var container = f.ContainerId == 0 ? null : _host.FindViewById<ViewGroup>(f.ContainerId);
            // AndroidX raises IllegalArgumentException here; this stub throws
            // InvalidOperationException instead.
            if (f.ContainerId != 0 && container == null)
                throw new InvalidOperationException($"No view found for id {f.ContainerId} for fragment {f.GetType().Name}");
            (f as DialogFragment)?.CreateDialog();
            f.View = f.OnCreateView(LayoutInflater.From(_host), container, null);
            if (f.View == null) return;
            container?.AddView(f.View);
            f.OnViewCreated(f.View, null);
            (f as DialogFragment)?.Dialog?.SetContentView(f.View);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager _manager;
        readonly List<(string Op, int ContainerId, Fragment Fragment, string Tag)> _ops = new List<(string, int, Fragment, string)>();
        readonly List<(Fragment Fragment, bool Added)> _done = new List<(Fragment, bool)>();
        internal bool OnBackStack;
        bool _committed;

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Op("add", containerViewId, fragment, null);
        public FragmentTransaction Add(Fragment fragment, string tag) => Op("add", 0, fragment, tag);
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) => Op("replace", containerViewId, fragment, null);
        public FragmentTransaction Remove(Fragment fragment) => Op("remove", 0, fragment, null);
        /// <summary>
        /// The name is ignored; AndroidX keeps it so PopBackStack can pop back to a named entry.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name) { OnBackStack = true; return this; }

        public int Commit()
        {
            if (_committed) throw new InvalidOperationException("commit already called");
            _committed = true;
            _manager.Enqueue(this);
            // Always 0, where AndroidX returns the back-stack entry id after AddToBackStack and a
            // negative number otherwise.
            return 0;
        }

        FragmentTransaction Op(string op, int containerId, Fragment fragment, string tag)
        {
            _ops.Add((op, containerId, fragment, tag));
            return this;
        }

        internal void Run()
        {
            foreach (var (op, containerId, fragment, tag) in _ops)
            {
                if (op == "replace")
                    foreach (var old in _manager.InContainer(containerId))
                    {
                        _manager.Remove(old, OnBackStack);
                        _done.Add((old, false));
                    }
                if (op == "remove")
                {
                    _manager.Remove(fragment, OnBackStack);
                    _done.Add((fragment, false));
                }
                else
                {
                    _manager.Add(fragment, containerId, tag);
                    _done.Add((fragment, true));
                }
            }
        }

        /// <summary>Undoes the transaction (back stack pop): added fragments go, removed ones come back.</summary>
        internal void Reverse()
        {
            for (var i = _done.Count - 1; i >= 0; i--)
            {
                var (fragment, added) = _done[i];
                if (added) _manager.Remove(fragment, false);
                else _manager.Add(fragment, fragment.ContainerId, null);
            }
        }
    }

    /// <summary>A fragment shown in its own dialog (the device's open dialog, so the console reaches its views).</summary>
    public class DialogFragment : Fragment
    {
        public const int StyleNormal = 0, StyleNoTitle = 1, StyleNoFrame = 2, StyleNoInput = 3;
        int _style, _theme;
        bool _dismissed;

        public Dialog Dialog { get; private set; }
        public virtual int Theme => _theme;

        /// <summary>
        /// AndroidX also switches to a panel theme for StyleNoFrame and StyleNoInput; here only a
        /// nonzero theme changes _theme.
        /// </summary>
        public void SetStyle(int style, int theme)
        {
            _style = style;
            if (theme != 0) _theme = theme;
        }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity, Theme);
        /// <summary>
        /// Empty here; AndroidX applies the style, hiding the title for StyleNoTitle and
        /// StyleNoInput and making the window unfocusable and untouchable for StyleNoInput.
        /// </summary>
        public virtual void SetupDialog(Dialog dialog, int style) { }

        public void Show(FragmentManager manager, string tag)
        {
            _dismissed = false;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual void Dismiss()
        {
            if (_dismissed) return;
            _dismissed = true;
            Dialog?.Dismiss();
            Manager?.BeginTransaction().Remove(this).Commit();
        }

        /// <summary>
        /// Runs for every DialogFragment whose view is made, even one in a container, while
        /// AndroidX shows a dialog only when the fragment was added without a container.
        /// </summary>
        internal void CreateDialog()
        {
            Dialog = OnCreateDialog(null);
            SetupDialog(Dialog, _style);
            Dialog.DismissEvent += (s, e) => Dismiss();
        }

        public override void OnStart()
        {
            base.OnStart();
            Dialog?.Show();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            if (Dialog == null) return;
            _dismissed = true;
            Dialog.Dismiss();
            Dialog = null;
        }
    }
}
