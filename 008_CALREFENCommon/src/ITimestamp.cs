using System;

namespace CALREFEN.Common
{
    /// <summary>
    /// Interface for timestamps.
    /// </summary>
    public interface ITimestamp
    {
        /// <summary>
        /// Gets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        DateTime TimeStamp { get; }
    }
}
