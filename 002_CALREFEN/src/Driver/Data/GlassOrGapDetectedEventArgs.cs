/*
 * Event data carrying a detection timestamp; the constructor converts it to UTC, the setter does
 * not.
 */
using System;

namespace CALREFEN.Driver.Data
{
    public class GlassOrGapDetectedEventArgs : EventArgs
    {
        public DateTime Timestamp { get; set; }

        public GlassOrGapDetectedEventArgs(DateTime timestamp)
        {
            Timestamp = timestamp.ToUniversalTime();
        }
    }
}
