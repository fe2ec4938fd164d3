/*
 * Wraps a Stopwatch with an added offset, so the elapsed time can be set to any value and keep
 * counting from there. RunningStateChanged is raised with the running state after Start, Stop and
 * Reset; Restart and Set raise no event.
 */
using System;
using System.Diagnostics;

namespace CALREFEN.Common.Utility
{
    public class SettableStopwatch
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private TimeSpan _delta = TimeSpan.Zero;

        public event EventHandler<EventArgs<bool>> RunningStateChanged;

        /// <summary>
        /// Every elapsed value is the underlying stopwatch's time plus _delta; the cast in
        /// ElapsedMilliseconds truncates the sum.
        /// </summary>
        public TimeSpan Elapsed => _stopwatch.Elapsed + _delta;
        public long ElapsedMilliseconds => (long)(_stopwatch.ElapsedMilliseconds + _delta.TotalMilliseconds);
        public long ElapsedTicks => _stopwatch.ElapsedTicks + _delta.Ticks;
        public bool IsRunning => _stopwatch.IsRunning;

        public static SettableStopwatch StartNew()
        {
            var result = new SettableStopwatch();
            result.Start();
            return result;
        }

        public void Start()
        {
            _stopwatch.Start();
            NotifyRunningStateChanged();
        }

        public void Stop()
        {
            _stopwatch.Stop();
            NotifyRunningStateChanged();
        }

        public void Reset()
        {
            _delta = TimeSpan.Zero;
            _stopwatch.Reset();
            NotifyRunningStateChanged();
        }

        public void Restart()
        {
            _delta = TimeSpan.Zero;
            _stopwatch.Restart();
        }
        
        public void Set(TimeSpan time)
        {
            // With 5 s elapsed, Set(10 s) makes Elapsed read 10 s; a running watch keeps counting
            // from there, and a stopped one stays stopped.
            var running = IsRunning;
            _stopwatch.Reset();
            _delta = time;
            if (running)
                _stopwatch.Start();
        }

        private void NotifyRunningStateChanged() =>
            RunningStateChanged?.Invoke(this, new EventArgs<bool>(_stopwatch.IsRunning));
    }
}
