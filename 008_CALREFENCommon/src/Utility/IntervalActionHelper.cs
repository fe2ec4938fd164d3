/*
 * Repeats a callback on a one-shot System.Threading.Timer that is re-armed only after each run
 * ends. IsEnabled arms or disarms the timer under _timerLock. OnTimerElapsed runs the action under
 * _executionLock and then re-arms it, and Finish takes the same lock, so it waits for a running
 * callback. Exceptions from the action are logged once per instance and swallowed.
 */
using System;
using System.Threading;
using CALREFEN.Common.Logging;

namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// Runs an action repeatedly without overlap, waiting the interval after each run ends (unlike
    /// StrictIntervalActionHelper, which keeps a fixed start-to-start interval).
    /// </summary>
    public class IntervalActionHelper
    {
        private readonly bool _startImmediately;
        private Timer _timer;
        private readonly TimeSpan _interval;
        private readonly Action _onElapsed;
        private readonly object _timerLock = new object();
        private readonly object _executionLock = new object();
        private bool _isEnabled;
        private bool _onElapsedErrorLogged;

        public IntervalActionHelper(TimeSpan interval, Action onElapsed)
            : this(interval, onElapsed, true)
        {
        }

        public IntervalActionHelper(TimeSpan interval, Action onElapsed, bool startImmediately)
        {
            _startImmediately = startImmediately;
            _interval = interval;
            _onElapsed = onElapsed;
            // A timer built without a due time stays idle until IsEnabled is set to true.
            _timer = new Timer(OnTimerElapsed);
        }

        ~IntervalActionHelper()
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
                    // A period of -1 makes each firing one-shot; a due time of 0 fires at once and
                    // -1 stops the timer. With a 5 s interval and startImmediately false, the
                    // first run comes 5000 ms after enabling.
                    _timer?.Change(_isEnabled ? _startImmediately ? 0 : (int)_interval.TotalMilliseconds : -1, -1);
                }
            }
        }

        /// <summary>
        /// Stops the timer, waits for a running action and runs it once more if executeAction is set.
        /// </summary>
        public void Finish(bool executeAction)
        {
            IsEnabled = false;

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
                if (!_onElapsedErrorLogged)
                {
                    Logger.Error("IntervalActionHelper", ex.ToString());
                    // The flag is never reset, so an action that keeps failing is logged only
                    // once.
                    _onElapsedErrorLogged = true;
                }
            }
        }

        private void OnTimerElapsed(object stateInfo)
        {
            lock (_executionLock)
            {
                // Checked under the lock, so a callback already queued when the helper was
                // disabled skips the action.
                if (IsEnabled)
                {
                    OnElapsed();
                }
            }

            // Checked again so that disabling during a run ends the cycle.
            lock (_timerLock)
            {
                if (IsEnabled)
                {
                    _timer?.Change((int)_interval.TotalMilliseconds, -1);
                }
            }
        }
    }
}
