/*
 * Decides whether a reference measurement is still valid by combining a stopwatch started by Reset
 * with a flag set by RequestReferenceMeasurement; a lock keeps reads and writes of both consistent
 * across threads.
 */
using System.Diagnostics;

namespace CALREFEN.Toolkit.Process.Referencing
{
    public class TimerBasedReferenceMeasurementTrigger : IReferenceMeasurementTrigger
    {
        private bool _invalidated;
        private readonly Stopwatch _sw = new Stopwatch();
        private readonly object _syncRoot = new object();

        public TimerBasedReferenceMeasurementTrigger()
        {
            // The default limit of int.MaxValue milliseconds (about 24.8 days) means that in
            // practice only the invalidation flag ends validity.
            ReferenceValidTimeMs = int.MaxValue;
        }

        public virtual bool IsReferenceValid
        {
            get
            {
                lock (_syncRoot)
                {
                    // Valid while the elapsed time does not exceed the limit and no request is
                    // pending; before the first Reset the stopwatch reads 0, so a new trigger
                    // counts as valid.
                    return _sw.ElapsedMilliseconds <= ReferenceValidTimeMs && !_invalidated;
                }
            }
        }

        public uint ReferenceValidTimeMs { get; set; }

        public virtual void Reset()
        {
            lock (_syncRoot)
            {
                // Clears a pending request and starts timing again from zero.
                _invalidated = false;
                _sw.Restart();
            }
        }

        public void RequestReferenceMeasurement()
        {
            lock (_syncRoot)
            {
                _invalidated = true;
            }
        }
    }
}
