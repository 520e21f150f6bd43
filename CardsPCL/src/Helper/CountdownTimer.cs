/*
 * Counts down whole seconds on a thread-pool timer, reporting the minutes and seconds left each
 * second and calling a finish callback at zero. The count lives in a state object passed to every
 * timer callback, which decrements it and disposes the timer when it runs out. ForceStop ends
 * early and still fires the finish callback; Dispose stops without it.
 */
using System;
using System.Threading;
using CardsPCL.Models.Timer;

namespace CardsPCL.Helper
{
    public class CountdownTimer : IDisposable
    {
        private readonly CountdownTimer.OnTickCallback _tickCallback;
        private readonly System.Threading.Timer _timer;
        private readonly CountdownTimer.OnFinishCallback _finishCallback;

        public CountdownTimer(int totalSeconds, OnTickCallback tickCallback, OnFinishCallback finishCallback)
        {
            // A total of zero or less finishes at once and creates no timer, so _timer stays null;
            // the null-conditional disposals rely on this.
            if (totalSeconds <= 0)
            {
                finishCallback?.Invoke();
            }
            else
            {
                _tickCallback = tickCallback;
                _finishCallback = finishCallback;
                var state = new ContdownTimerState
                {
                    Seconds = totalSeconds
                };
                _timer = new System.Threading.Timer(HandleTimerCallback,
                    state,
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(1));
            }
        }

        protected virtual void HandleTimerCallback(object state)
        {
            if (!(state is ContdownTimerState contdownTimerState))
                return;
            if (contdownTimerState.Seconds <= 0)
            {
                _timer?.Dispose();
                _finishCallback?.Invoke();
            }
            else
            {
                // Values are read before the decrement: 61 seconds first reports 1 min 1 sec, and
                // after the tick showing 0:01 the next tick calls finish.
                var numMin = contdownTimerState.Seconds / 60;
                var numSec = contdownTimerState.Seconds % 60;
                contdownTimerState.Seconds--;

                _tickCallback?.Invoke(numMin, numSec);
            }
        }

        public void ForceStop()
        {
            _timer?.Dispose();
            _finishCallback?.Invoke();
        }

        public void Dispose()
        {
            _timer?.Dispose();
        }

        public delegate void OnTickCallback(int min, int sec);

        public delegate void OnFinishCallback();
    }
}
