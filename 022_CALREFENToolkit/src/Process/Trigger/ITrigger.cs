namespace CALREFEN.Toolkit.Process.Trigger
{
    /// <summary>
    /// A condition that is polled to start a measurement.
    /// </summary>
    public interface ITrigger
    {
        /// <summary>
        /// Delay time in milliseconds between polling measurements
        /// </summary>
        uint PollingDelayMs { get; set; }

        /// <summary>
        /// Resets the trigger.
        /// </summary>
        void Reset();

        /// <summary>
        /// Determines whether the trigger condition is met.
        /// </summary>
        bool IsTriggered();

        /// <summary>
        /// Determines whether the observed state changed since the last poll.
        /// </summary>
        bool IsChanged();

        /// <summary>
        /// Blocks until the trigger condition is met.
        /// </summary>
        bool WaitUntilTriggered();
    }
}
