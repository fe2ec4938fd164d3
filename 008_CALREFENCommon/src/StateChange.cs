namespace CALREFEN.Common
{
    /// <summary>
    /// Enum that indicates a state transition
    /// </summary>
    public enum StateChange
    {
        /// <summary>
        /// Used for Events that are only sent from something.
        /// </summary>
        /// <remarks>
        /// Ports and Devices havee only OneWay event, as those can only send data.
        /// Processes have both types as those may get and receive data.
        /// The "Processes Side A" will send a one way event to its "Processes Side B" in order to indicate a change in its state
        /// This is like a status report that a Port or Device has to do.
        /// </remarks>
        OneWay,
        /// <summary>
        /// Used for Events that are sent from something and _request_ a specific from another entity.
        /// </summary>
        TwoWay
    }
}
