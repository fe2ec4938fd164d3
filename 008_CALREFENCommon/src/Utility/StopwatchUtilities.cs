/*
 * Prints to the console whether Stopwatch uses a high-resolution counter, its tick frequency, and
 * how long one tick lasts.
 */
using System;
using System.Diagnostics;

namespace CALREFEN.Common.Utility
{
    public static class StopwatchUtilities
    {
        public static void DisplayTimerProperties()
        {
            // Display the timer frequency and resolution.
            Console.WriteLine(Stopwatch.IsHighResolution
                ? "Operations timed using the system's high-resolution performance counter."
                : "Operations timed using the DateTime class.");

            var frequency = Stopwatch.Frequency;
            Console.WriteLine("  Timer frequency in ticks per second = {0}", frequency);
            // Integer division truncates: at 10,000,000 ticks per second one tick is 100 ns, and
            // frequencies above one billion give 0.
            long nanosecPerTick = (1000L*1000L*1000L) / frequency;
            Console.WriteLine("  Timer is accurate within {0} nanoseconds", nanosecPerTick);
        }
    }
}
