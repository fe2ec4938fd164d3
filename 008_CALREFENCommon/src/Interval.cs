using System;
using CALREFEN.Common.Utility;

namespace CALREFEN.Common
{
    /// <summary>
    /// Tests whether a specified interval span has passed since the last check.
    /// </summary>
    public class Interval
    {
        /// <summary>
        /// Gets the interval time.
        /// </summary>
        public TimeSpan Timespan { get; }

        /// <summary>
        /// Resets the interval timer.
        /// </summary>
        /// <param name="initiallyElapsed">if set to <c>true</c> if the interval is initially elapsed.</param>
        public void Reset(bool initiallyElapsed = false)
        {
            _initiallyElapsed = initiallyElapsed;
            _referenceTime = CalrefenDateTime.UtcNow;
        }

        public bool IsElapsed(bool autoReset = true)
        {
            // True when the forced flag is set or Timespan has passed since the reference time;
            // e.g. span 5 s, reset at t=10 s, true from t=15 s.
            if (!(_initiallyElapsed || this._referenceTime + this.Timespan <= CalrefenDateTime.UtcNow))
                return false;
            
            // The forced flag is used up by the first true result; without autoReset, later checks
            // stay true once the span has passed.
            _initiallyElapsed = false;
            if (autoReset)
                Reset();
            return true;
        }

        private DateTime _referenceTime;
        private bool _initiallyElapsed;

        /// <summary>
        /// Initializes a new instance of the <see cref="Interval"/> class.
        /// </summary>
        /// <param name="timespan">The timespan.</param>
        /// <param name="initiallyElapsed">if set to <c>true</c> the interval is initially elapsed.</param>
        public Interval(TimeSpan timespan, bool initiallyElapsed = false)
        {
            this.Timespan = timespan;

            Reset(initiallyElapsed);
        }
    }
}
