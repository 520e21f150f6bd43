// Stand-in of AndroidX Activity and Lifecycle (Xamarin.AndroidX.Activity, .Lifecycle.Common):
// ComponentActivity with its lifecycle state and back-press dispatcher.
using System;
using System.Collections.Generic;
using Android.OS;

namespace AndroidX.Lifecycle
{
    /// <summary>
    /// Unlike the AndroidX Lifecycle, this one takes no observers; it only exposes CurrentState.
    /// </summary>
    public class Lifecycle : Java.Lang.Object
    {
        public State CurrentState { get; internal set; } = State.Initialized;

        /// <summary>The lifecycle states, in order (a Java enum bound as a class).</summary>
        public sealed class State : Java.Lang.Object
        {
            readonly int _order;
            readonly string _name;
            State(int order, string name) { _order = order; _name = name; }
            public static readonly State Destroyed = new State(0, "DESTROYED");
            public static readonly State Initialized = new State(1, "INITIALIZED");
            public static readonly State Created = new State(2, "CREATED");
            public static readonly State Started = new State(3, "STARTED");
            public static readonly State Resumed = new State(4, "RESUMED");
            public bool IsAtLeast(State state) => _order >= state._order;
            public override string ToString() => _name;
        }
    }
}

namespace AndroidX.Activity
{
    using LifecycleState = global::AndroidX.Lifecycle.Lifecycle.State;

    public class ComponentActivity : Android.App.Activity
    {
        public ComponentActivity() { OnBackPressedDispatcher = new OnBackPressedDispatcher(() => base.OnBackPressed()); }

        public global::AndroidX.Lifecycle.Lifecycle Lifecycle { get; } = new global::AndroidX.Lifecycle.Lifecycle();
        public OnBackPressedDispatcher OnBackPressedDispatcher { get; }

        protected override void OnCreate(Bundle savedInstanceState) { base.OnCreate(savedInstanceState); Lifecycle.CurrentState = LifecycleState.Created; }
        protected override void OnStart() { base.OnStart(); Lifecycle.CurrentState = LifecycleState.Started; }
        protected override void OnResume() { base.OnResume(); Lifecycle.CurrentState = LifecycleState.Resumed; }
        protected override void OnPause() { Lifecycle.CurrentState = LifecycleState.Started; base.OnPause(); }
        protected override void OnStop() { Lifecycle.CurrentState = LifecycleState.Created; base.OnStop(); }
        protected override void OnDestroy() { Lifecycle.CurrentState = LifecycleState.Destroyed; base.OnDestroy(); }

        /// <summary>Back goes through the dispatcher: its callbacks first, else the platform's back (finish).</summary>
        public override void OnBackPressed() => OnBackPressedDispatcher.OnBackPressed();
    }

    public class OnBackPressedDispatcher : Java.Lang.Object
    {
        readonly Action _fallback;
        /// <summary>Back handlers, newest last; each returns whether it handled the press.</summary>
        internal readonly List<Func<bool>> Callbacks = new List<Func<bool>>();
        internal OnBackPressedDispatcher(Action fallback) { _fallback = fallback; }

        public void OnBackPressed()
        {
            // In AndroidX, OnBackPressedCallback objects join through AddCallback and the newest
            // enabled one takes the press; here handlers are functions that may return false to
            // pass the press on.
            for (var i = Callbacks.Count - 1; i >= 0; i--)
                if (Callbacks[i]()) return;
            _fallback();
        }
    }
}
