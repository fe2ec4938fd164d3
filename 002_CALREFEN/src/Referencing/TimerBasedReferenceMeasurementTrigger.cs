namespace CALREFEN.Referencing
{
    /// <summary>
    /// Class TimerBasedReferenceMeasurementTrigger.
    /// </summary>
    /// <seealso cref="IReferenceMeasurementTrigger" />
    public class TimerBasedReferenceMeasurementTrigger : IReferenceMeasurementTrigger
    {
        /// <summary>
        /// The invalidated
        /// </summary>
        private bool _invalidated;

        /// <summary>
        /// The sw
        /// </summary>
        private readonly System.Diagnostics.Stopwatch _sw = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// The synchronize root
        /// </summary>
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="TimerBasedReferenceMeasurementTrigger"/> class.
        /// </summary>
        public TimerBasedReferenceMeasurementTrigger()
        {
            // With int.MaxValue milliseconds, about 24.8 days, the reference stays valid for
            // practical purposes until RequestReferenceMeasurement is called or a shorter time is
            // set.
            ReferenceValidTimeMs = int.MaxValue;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is reference valid.
        /// </summary>
        /// <value><c>true</c> if this instance is reference valid; otherwise, <c>false</c>.</value>
        public virtual bool IsReferenceValid
        {
            // Valid only when no request is pending and the elapsed time is within the limit.
            // Before the first Reset the stopwatch is not running and reads 0 ms, so the reference
            // counts as valid.
            get
            {
                lock (_syncRoot)
                {
                    // The lock makes the flag and the stopwatch be read as a consistent pair
                    // against concurrent Reset or request calls.
                    return !_invalidated && _sw.ElapsedMilliseconds <= ReferenceValidTimeMs;
                }
            }
        }

        /// <summary>
        /// Gets or sets the reference valid time ms.
        /// </summary>
        /// <value>The reference valid time ms.</value>
        public uint ReferenceValidTimeMs { get; set; }

        /// <summary>
        /// Resets this instance.
        /// </summary>
        public virtual void Reset()
        {
            lock (_syncRoot)
            {
                _invalidated = false;
                // Restart clears the elapsed time and starts timing, so the validity window runs
                // from the last Reset.
                _sw.Restart();
            }
        }

        /// <summary>
        /// Flag indicating that the reference measurement may be triggered.
        /// </summary>
        public void RequestReferenceMeasurement()
        {
            lock (_syncRoot)
            {
                // Sets invalid at once whatever the elapsed time; only Reset clears it.
                _invalidated = true;
            }
        }
    }
}
