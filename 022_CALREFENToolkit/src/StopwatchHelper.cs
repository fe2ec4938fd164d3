using System;
using System.Diagnostics;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// This helper class combines a stopwatch with Ilogger so that it is sufficient to add some code
    /// at the beginning of a function. 
    /// </summary>
    public class StopwatchHelper : IDisposable
    {
        /// <summary>
        /// The nest level
        /// </summary>
        public int NestLevel = 0;

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        public string Description { get; set; }

        /// <summary>
        /// Gets the stop watch.
        /// </summary>
        /// <value>
        /// The stop watch.
        /// </value>
        public Stopwatch StopWatch { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="StopwatchHelper"/> class. And starts a stopwatch.
        /// </summary>
        public StopwatchHelper()
        {
            StopWatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Creates the nested helper with the nest level increased by one.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns></returns>
        public StopwatchHelper CreateNested(string description = "")
        {
            // The nested helper starts its own stopwatch; NestLevel is only stored and does not
            // change the log text.
            return new StopwatchHelper() { Description = description, NestLevel = NestLevel + 1 };
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // The stopwatch keeps running, so a second Dispose logs a larger time; 1234 ms is
            // formatted with "N0" as "1,234 ms" in a culture using comma grouping.
            var time = StopWatch.ElapsedMilliseconds;
            string msg = $"{Description} {time.ToString("N0")} ms";
            Logger.Trace("Stopwatch", msg);
        }
    }
}
