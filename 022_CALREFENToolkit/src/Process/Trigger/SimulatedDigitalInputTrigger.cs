using CALREFEN.Common.Data;
using System.Diagnostics;
using System.Threading;

namespace CALREFEN.Toolkit.Process.Trigger
{
    /// <summary>
    /// SimulatedDigitalInputTrigger class
    /// </summary>
    public class SimulatedDigitalInputTrigger : IDigitalTrigger
    {
        /// <summary>
        /// Interval in milliseconds
        /// </summary>
        public int IntervalMs { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SimulatedDigitalInputTrigger()
            : this(15000)
        {
            // The base constructor has already started the thread, so this assignment can come
            // after polling has begun.
            PollingDelayMs = 10;
        }

        private readonly Stopwatch _sw = new Stopwatch();
        private bool _internalState = true;
        private AutoResetEvent _isTriggered = new AutoResetEvent(false);
        private AutoResetEvent _isChanged = new AutoResetEvent(false);
        private Thread _backgroundThread;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="intervalMs">interval in milliseconds</param>
        public SimulatedDigitalInputTrigger(int intervalMs)
        {
            _sw.Start();
            this.IntervalMs = intervalMs;

            _backgroundThread = new Thread(ThreadProc);
            _backgroundThread.Name = "Simulated Digital Input Trigger";
            _backgroundThread.IsBackground = true;
            _backgroundThread.Start();
        }

        /// <summary>
        /// The loop checks its own thread's IsAlive, which is always true, so it runs for the whole
        /// process. As a background thread it does not keep the process alive.
        /// </summary>
        private void ThreadProc()
        {
            try
            {
                while (_backgroundThread.IsAlive)
                {
                    // The state toggles every IntervalMs, with a resolution of the 100 ms sleep.
                    // The default 15000 gives a 30 s cycle.
                    if (_sw.ElapsedMilliseconds > IntervalMs)
                    {
                        _sw.Reset();
                        _sw.Start();

                        _internalState = !_internalState;
                        _isChanged.Set();

                        // TriggerEdge is fixed to Rising, so only the change to high sets the
                        // trigger.
                        if ((_internalState && (TriggerEdge == TriggerEdge.Rising || TriggerEdge == TriggerEdge.HighLevel)) ||
                            ((!_internalState) && TriggerEdge == TriggerEdge.Falling) ||
                            TriggerEdge == TriggerEdge.LowLevel ||
                            TriggerEdge == TriggerEdge.HighAndFalling
                            )
                        {
                            _isTriggered.Set();
                        }
                    }

                    Thread.Sleep(100);
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// Polling delay time in milliseconds before reading the measurement
        /// </summary>
        public uint PollingDelayMs { get; set; }

        /// <summary>
        /// Signal edge that triggers the event
        /// </summary>
        public TriggerEdge TriggerEdge { get { return TriggerEdge.Rising; } }

        /// <summary>
        /// Returns true when the digital signal is high
        /// </summary>
        /// <returns>true if the digital signal is high</returns>
        public bool IsHigh()
        {
            return _internalState;
        }

        /// <summary>
        /// Returns true when the digital signal is low
        /// </summary>
        /// <returns>true if the digital signal is low</returns>
        public bool IsLow()
        {
            return !IsHigh();
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
            _sw.Reset();
            _sw.Start();
        }

        /// <summary>
        /// Returns true if the trigger condition is fulfilled
        /// </summary>
        /// <returns>true if the trigger condition is fulfilled</returns>
        public bool IsTriggered()
        {
            // Auto reset: a true result consumes the signal, so each toggle triggers at most once.
            return _isTriggered.WaitOne(0);
        }

        /// <summary>
        /// Returns true when the state has changed since the last call of IsChanged
        /// </summary>
        /// <returns>true when the state has changed since the last call of IsChanged</returns>
        public bool IsChanged()
        {
            return _isChanged.WaitOne(0);
        }

        /// <summary>
        /// Wait until the trigger condition is fulfilled
        /// </summary>
        /// <returns>always true</returns>
        public bool WaitUntilTriggered()
        {
            // Restarting the stopwatch postpones the next toggle by a full interval. A trigger
            // already pending still returns at once.
            Reset();

            // -1 waits with no timeout.
            return _isTriggered.WaitOne(-1);
        }
    }
}
