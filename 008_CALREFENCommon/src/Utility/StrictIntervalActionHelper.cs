/*
 * Runs an action repeatedly on a thread-pool timer, never overlapping runs. Each callback disarms
 * the timer, runs the action under a lock, then re-arms it one-shot for what remains of the
 * interval. IsEnabled starts and stops the cycle; Finish stops it and can run the action one last
 * time.
 */
using System;
using System.Diagnostics;
using System.Threading;
using CALREFEN.Common.Logging;

namespace CALREFEN.Common.Utility
{
    public class StrictIntervalActionHelper
    {
        private readonly bool _startImmediately;
        private Timer _timer;
        private readonly TimeSpan _interval;
        private readonly Action _onElapsed;
        /// <summary>
        /// _timerLock guards every timer Change against the finalizer disposing it; _executionLock
        /// keeps the action and Finish from running at the same time.
        /// </summary>
        private readonly object _timerLock = new object();
        private readonly object _executionLock = new object();
        private bool _isEnabled;
        private bool _onElapsedErrorLogged;

        public StrictIntervalActionHelper(TimeSpan interval, Action onElapsed)
            : this(interval, onElapsed, true)
        {
        }

        public StrictIntervalActionHelper(TimeSpan interval, Action onElapsed, bool startImmediately)
        {
            _startImmediately = startImmediately;
            _interval = interval;
            _onElapsed = onElapsed;

            // The timer is created disarmed, so nothing runs until IsEnabled is set to true.
            _timer = new Timer(OnTimerElapsed);
        }

        ~StrictIntervalActionHelper()
        {
            lock (_timerLock)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled == value)
                {
                    return;
                }
                
                _isEnabled = value;

                lock (_timerLock)
                {
                    // Enabling fires after 0 ms, or after one interval if startImmediately is
                    // false; disabling passes -1 to disarm. A period of -1 keeps every firing
                    // one-shot.
                    _timer?.Change(_isEnabled ? _startImmediately ? 0 : (int)_interval.TotalMilliseconds : -1, -1);
                }
            }
        }

        public void Finish(bool executeAction)
        {
            IsEnabled = false;

            // Taking the execution lock waits for any run already in progress before the final
            // run.
            lock (_executionLock)
            {
                if (executeAction)
                {
                    OnElapsed();
                }
            }
        }

        protected void OnElapsed()
        {
            try
            {
                _onElapsed?.Invoke();
            }
            catch (Exception ex)
            {
                // Only the first failure is logged; later exceptions are swallowed.
                if (!_onElapsedErrorLogged)
                {
                    Logger.Error("IntervalActionHelper", ex.ToString());
                    _onElapsedErrorLogged = true;
                }
            }
        }

        private void OnTimerElapsed(object stateInfo)
        {
            var stopwatch = Stopwatch.StartNew();

            lock (_timerLock)
            {
                _timer?.Change(-1, -1);
            }

            lock (_executionLock)
            {
                if (IsEnabled)
                {
                    OnElapsed();
                }
            }

            lock (_timerLock)
            {
                if (IsEnabled)
                {
                    // Time spent in the action is subtracted: with a 1000 ms interval and a 300 ms
                    // run, the next firing comes 700 ms later, and a run longer than the interval
                    // refires at once.
                    var interval = (int)System.Math.Max(_interval.TotalMilliseconds - stopwatch.ElapsedMilliseconds, 0);
                    _timer?.Change(interval, -1);
                }
            }
        }
    }
}
