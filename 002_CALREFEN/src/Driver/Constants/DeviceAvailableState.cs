namespace CALREFEN.Driver.Constants
{
    /// <summary>
    /// Indicates whether the unit is currently available, not available, or not yet determined
    /// </summary>
    public enum DeviceAvailableState
    {
        /// <summary>
        /// The availability has not yet been determined.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// The device is currently available
        /// </summary>
        Available = 1,

        /// <summary>
        /// The device is currently not available
        /// </summary>
        NotAvailable = 2,

        /// <summary>
        /// The device is connected but reports errors
        /// </summary>
        ConnectedWithErrors = 3,

        /// <summary>
        /// The device is being initialized
        /// </summary>
        Initializing = 4,

        // Names the programs use for the states above.
        Connected = Available,
        Inaccessible = NotAvailable
    }
}
