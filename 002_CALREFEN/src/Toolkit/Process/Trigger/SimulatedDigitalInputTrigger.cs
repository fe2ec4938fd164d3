/*
 * Simulates a digital input with a background thread. The thread checks a stopwatch every 100 ms
 * and toggles an internal state once IntervalMs has passed. Each toggle sets the change event and,
 * depending on TriggerEdge, the trigger event. Both are AutoResetEvents, so one signal satisfies a
 * single successful IsTriggered, IsChanged or wait. TriggerEdge is fixed at Raising, so only
 * toggles to high fire. The state starts high, so with the default 15000 ms the first trigger
 * comes after about 30 s.
 */
using System.Diagnostics;
using System.Threading;
using CALREFEN.Common.Data;

namespace CALREFEN.Toolkit.Process.Trigger
{
    public class SimulatedDigitalInputTrigger : IDigitalTrigger
    {
        Thread _backgroundThread;
        readonly Stopwatch _sw = new Stopwatch();
        bool _internalState = true;
        #region Constructors

        /// <summary>
        /// PollingDelayMs is set to 10 only here; the interval constructor leaves it at 0.
        /// </summary>
        public SimulatedDigitalInputTrigger()
            : this(15000)
        {
            PollingDelayMs = 10;
        }

        public SimulatedDigitalInputTrigger(int intervalMs)
        {
            _sw.Start();
            IntervalMs = intervalMs;

            _backgroundThread = new Thread(ThreadProc) { Name = "Simulated Digital Input Trigger", IsBackground = true };
            _backgroundThread.Start();
        }

        #endregion

        #region Properties

        public int IntervalMs { get; private set; }

        #endregion

        #region Private functions

        AutoResetEvent _isTriggered = new AutoResetEvent(false);
        AutoResetEvent _isChanged = new AutoResetEvent(false);
        void ThreadProc()
        {
            try
            {
                // The loop runs on _backgroundThread itself, so IsAlive stays true and the loop
                // runs for the life of the process. It does not keep the process open because the
                // thread is a background thread.
                while (_backgroundThread.IsAlive)
                {
                    // Because of the 100 ms sleep, a toggle comes up to about 100 ms after the
                    // interval has passed.
                    if (_sw.ElapsedMilliseconds > IntervalMs)
                    {
                        _sw.Reset();
                        _sw.Start();

                        _internalState = !_internalState;
                        _isChanged.Set();

                        // With TriggerEdge Raising, only the first clause can hold, so the trigger
                        // is set on toggles to high, every second interval.
                        if (
                            (_internalState && (TriggerEdge == TriggerEdge.Raising || TriggerEdge == TriggerEdge.High)) ||
                            (!_internalState && TriggerEdge == TriggerEdge.Falling || TriggerEdge == TriggerEdge.Low || TriggerEdge == TriggerEdge.Both))
                        {
                           _isTriggered.Set();
                        }
                    }

                    Thread.Sleep(100);
                }
            }
            catch (ThreadAbortException)
            {
                // expected at program end
            }
        }
        #endregion Private functions

        #region Implementation of ITrigger / IDigitalTrigger

        public uint PollingDelayMs { get; set; }

        public TriggerEdge TriggerEdge => TriggerEdge.Raising;

        public bool IsHigh()
        {
            return _internalState;
        }

        public bool IsLow()
        {
            return !IsHigh();
        }

        /// <summary>
        /// Restarting the stopwatch delays the next toggle by a full interval; signals already
        /// pending stay set.
        /// </summary>
        public void Reset()
        {
            _sw.Reset();
            _sw.Start();
        }

        public bool IsTriggered()
        {
            return _isTriggered.WaitOne(0);
        }

        public bool IsChanged()
        {
            return _isChanged.WaitOne(0);
        }

        /// <summary>
        /// A trigger already pending returns at once; otherwise the wait is at least one interval
        /// after the Reset.
        /// </summary>
        public bool WaitUntilTriggered()
        {
            Reset();
            return _isTriggered.WaitOne(-1);
        }
        #endregion
    }
}
