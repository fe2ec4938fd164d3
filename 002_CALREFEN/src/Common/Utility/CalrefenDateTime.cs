/*
 * Provides current local and UTC times that advance only by a running stopwatch from one clock
 * reading, so later system clock changes don't move them. The first read of either property takes
 * that reading lazily under a lock, and Sync can be called again to re-anchor both values.
 */
using System;
using System.Diagnostics;

namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// CALREFEN replacement for System.DateTime.
    /// This class provides monotonic time.
    /// </summary>
    public abstract class CalrefenDateTime
    {
        private static readonly object _lockObject = new object();

        private static DateTime _syncTime;
        private static DateTime _syncTimeUtc;
        /// <summary>
        /// Null means no reading has been taken yet; each property checks it before and again
        /// inside the lock so only one first caller runs Sync.
        /// </summary>
        private static System.Diagnostics.Stopwatch _stopwatch;

        public static DateTime Now
        {
            get
            {
                if (_stopwatch == null /* whereas _syncTime is implicitly valid */)
                {
                    lock (_lockObject)
                    {
                        if (_stopwatch == null)
                        {
                            Sync();
                        }
                    }
                }

                // E.g. synced at 10:00:00, a read 90 seconds later gives 10:01:30 even if the
                // system clock was moved back meanwhile.
                return _syncTime + _stopwatch.Elapsed;
            }
        }

        public static DateTime UtcNow
        {
            get
            {
                if (_stopwatch == null /* whereas _syncTime is implicitly valid */)
                {
                    lock (_lockObject)
                    {
                        if (_stopwatch == null)
                        {
                            Sync();
                        }
                    }
                }

                return _syncTimeUtc + _stopwatch.Elapsed;
            }
        }

        public static void Sync()
        {
            lock (_lockObject)
            {
                _syncTime = DateTime.Now;
                _syncTimeUtc = _syncTime.ToUniversalTime();
                _stopwatch = new Stopwatch();
                _stopwatch.Start();
            }
        }
    }
}
