// Stand-in of Android's main (UI) thread and its looper: one thread running posted work in order, with a
// SynchronizationContext so that await continuations of UI code come back to it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace DeviceStandIn
{
    public static class UiThread
    {
        static readonly object Gate = new object();
        static readonly Queue<Action> Queue = new Queue<Action>();
        static Thread _thread;
        static bool _busy;
        static int _asyncOperations;

        /// <summary>Called with every exception the UI code lets escape (the app would crash here).</summary>
        public static Action<Exception> Crash { get; set; } = e => Device.Output?.Invoke("[crash] " + e.GetType().Name + ": " + e.Message + " " + e.StackTrace?.Split('\n').FirstOrDefault()?.Trim());

        public static bool IsCurrent => _thread != null && Thread.CurrentThread == _thread;

        static void EnsureStarted()
        {
            lock (Gate)
            {
                if (_thread != null) return;
                _thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
                _thread.Start();
                HttpWatch.Start();
            }
        }

        public static void Post(Action action)
        {
            EnsureStarted();
            lock (Gate) { Queue.Enqueue(action); Monitor.PulseAll(Gate); }
        }

        /// <summary>Runs at once when called on the UI thread, else posts (Activity.RunOnUiThread).</summary>
        public static void Run(Action action)
        {
            if (IsCurrent) action(); else Post(action);
        }

        /// <summary>Runs on the UI thread and waits for it to finish; rethrows what it threw.</summary>
        public static void Invoke(Action action)
        {
            if (IsCurrent) { action(); return; }
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
            done.Wait();
            if (error != null) throw new Exception(error.Message, error);
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            while (true)
            {
                Action next = null;
                lock (Gate)
                {
                    while (Queue.Count == 0) Monitor.Wait(Gate);
                    next = Queue.Dequeue();
                    _busy = true;
                }
                try { next(); }
                catch (Exception e) { Crash?.Invoke(e); }
                finally { lock (Gate) _busy = false; }
            }
        }

        /// <summary>
        /// Waits until the app is quiet: no UI work queued or running, no HTTP request in flight, no thread-pool work queued, over a short
        /// quiet spell (a polling timer's brief ticks allowed) (longer while async void UI methods are still awaiting), no more thread-pool threads busy than before
        /// the app started (see <see cref="MarkIdle"/>; device tests must not run in parallel with others); gives up after
        /// <paramref name="timeoutMs"/>.
        /// </summary>
        public static bool Settle(int timeoutMs = 15000)
        {
            EnsureStarted();
            var clock = Stopwatch.StartNew();
            var window = new Queue<bool>();
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                bool quiet;
                lock (Gate) quiet = Queue.Count == 0 && !_busy;
                quiet = quiet && HttpWatch.InFlight == 0 && ThreadPool.PendingWorkItemCount == 0 && BusyWorkers() <= _idleWorkers;
                // Samples every 10 ms; a polling timer's short ticks may be caught now and then (up to a fifth of them).
                window.Enqueue(quiet);
                var needed = (Volatile.Read(ref _asyncOperations) > 0 ? 800 : 400) / 10;
                while (window.Count > needed) window.Dequeue();
                if (quiet && window.Count == needed && window.Count(q => !q) <= needed / 5) return true;
                Thread.Sleep(10);
            }
            return false;
        }

        static int _idleWorkers;

        /// <summary>Busy thread-pool threads besides the caller: a caller that moves between pool threads (an awaiting test) counts the same.</summary>
        static int BusyWorkers()
        {
            ThreadPool.GetMaxThreads(out var max, out _);
            ThreadPool.GetAvailableThreads(out var free, out _);
            return max - free - (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
        }

        /// <summary>Notes how many thread-pool threads are busy before the app runs (a test runner's):
        /// the fewest over a short spell, so work just finishing (a server starting or stopping) is not counted as idle.</summary>
        public static void MarkIdle()
        {
            _idleWorkers = BusyWorkers();
            for (var i = 0; i < 20; i++, Thread.Sleep(10)) _idleWorkers = Math.Min(_idleWorkers, BusyWorkers());
        }

        static int _run;

        /// <summary>The app's current run (each start on the device is a new process).</summary>
        public static int CurrentRun => Volatile.Read(ref _run);

        /// <summary>Drops queued work (a new app start on the same device): the previous run's awaits no longer come back.</summary>
        public static void Reset()
        {
            lock (Gate) { Queue.Clear(); _run++; _asyncOperations = 0; }
            Post(() => SynchronizationContext.SetSynchronizationContext(new UiContext()));
        }

        sealed class UiContext : SynchronizationContext
        {
            readonly int _ofRun = CurrentRun;
            public override void Post(SendOrPostCallback d, object state) { if (_ofRun == CurrentRun) UiThread.Post(() => d(state)); }
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref _asyncOperations);
            public override void OperationCompleted() => Interlocked.Decrement(ref _asyncOperations);
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Counts HTTP requests in flight (System.Net.Http's diagnostic events).</summary>
        sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            static int _inFlight;
            static IDisposable _subscription;
            public static int InFlight => Volatile.Read(ref _inFlight);
            public static void Start() => _subscription ??= DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref _inFlight);
                else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref _inFlight);
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}
