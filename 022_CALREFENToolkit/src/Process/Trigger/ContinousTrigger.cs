using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using System;

namespace CALREFEN.Toolkit.Process.Trigger
{
    /// <summary>
    /// Trigger that is always triggered
    /// </summary>
    public class ContinousTrigger : ITrigger
    {
        /// <summary>
        /// Null means triggering is not suppressed. The value is compared with
        /// CalrefenDateTime.UtcNow, so callers must pass a UTC time.
        /// </summary>
        private DateTime? _suppressUntil;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ContinousTrigger()
        {
            // The value is only stored here; nothing in this class waits on it.
            PollingDelayMs = 10;
        }

        /// <summary>
        /// Delay time in milliseconds between polling measurements (default: 10ms)
        /// </summary>
        public uint PollingDelayMs { get; set; }

        /// <summary>
        /// Returns the trigger edge
        /// </summary>
        public TriggerEdge TriggerEdge { get { return TriggerEdge.HighAndFalling; } }

        /// <summary>
        /// Reset
        /// </summary>
        public void Reset()
        {
        }

        /// <summary>
        /// Method returns always true, unless triggering is suppressed.
        /// </summary>
        /// <returns>true if not suppressed, otherwise false</returns>
        public bool IsTriggered()
        {
            // Once the suppression time has passed the field is not cleared; it stays in place but
            // no longer has any effect.
            if (_suppressUntil != null && CalrefenDateTime.UtcNow < _suppressUntil.Value)
                return false;

            return true;
        }

        /// <summary>
        /// Method returns always true.
        /// </summary>
        /// <returns>always true</returns>
        public bool IsChanged()
        {
            return true;
        }

        /// <summary>
        /// Method returns always true.
        /// </summary>
        /// <returns>always true</returns>
        public bool WaitUntilTriggered()
        {
            return true;
        }

        /// <summary>
        /// Suppress IsTriggered calls until the timout has been gone.
        /// </summary>
        /// <param name="resultTimeout">time until which IsTriggered returns false</param>
        public void SuppressUntil(DateTime resultTimeout)
        {
            _suppressUntil = resultTimeout;
        }
    }
}
