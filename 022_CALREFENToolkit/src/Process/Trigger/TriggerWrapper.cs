using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;

namespace CALREFEN.Toolkit.Process.Trigger
{
    /// <summary>
    /// ITrigger wrapper. Useful if you want to return an ITrigger at a function, but you have to return a new instance of a trigger at each call of the function.
    /// </summary>
    public class TriggerWrapper : ITrigger
    {
        private readonly ITrigger _trigger;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="trigger">underlying ITrigger</param>
        public TriggerWrapper(ITrigger trigger)
        {
            // A null trigger is not rejected here; it only fails on first use.
            _trigger = trigger;
        }

        /// <summary>
        /// Delay time in milliseconds between polling measurements
        /// </summary>
        public uint PollingDelayMs
        {
            get
            {
                return _trigger.PollingDelayMs;
            }

            set
            {
                _trigger.PollingDelayMs = value;
            }
        }

        /// <summary>
        /// Resets the underlying trigger.
        /// </summary>
        public void Reset()
        {
            _trigger.Reset();
        }

        /// <summary>
        /// Determines whether this instance is triggered.
        /// </summary>
        /// <returns><c>true</c> if this instance is triggered; otherwise, <c>false</c>.</returns>
        public bool IsTriggered()
        {
            return _trigger.IsTriggered();
        }

        /// <summary>
        /// Determines whether this instance is changed.
        /// </summary>
        /// <returns><c>true</c> if this instance is changed; otherwise, <c>false</c>.</returns>
        public bool IsChanged()
        {
            return _trigger.IsChanged();
        }

        /// <summary>
        /// Waits until triggered.
        /// </summary>
        /// <returns><c>true</c>, if until triggered was waited, <c>false</c> otherwise.</returns>
        public bool WaitUntilTriggered()
        {
            return _trigger.WaitUntilTriggered();
        }
    }
}
