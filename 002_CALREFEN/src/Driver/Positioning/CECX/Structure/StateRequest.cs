namespace CALREFEN.Driver.Positioning.CECX.Structure
{
    /// <summary>
    /// State requests which are send to the positioning channel.
    /// </summary>
    /// <remarks>C2NetStateRequest.h Enumeration 'C2NetStateRequest'</remarks>
    public enum StateRequest : byte
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Request Uninitialized state.
        /// </summary>
        GoToUninitialized = 0x01,

        /// <summary>
        /// Request Programming state.
        /// </summary>
        GoToProgramming = 0x02,

        /// <summary>
        /// Request Initialized state.
        /// </summary>
        GoToInitialized = 0x03,

        /// <summary>
        /// Request Automatic Mode state.
        /// </summary>
        GoToAutomaticMode = 0x04,

        /// <summary>
        /// Request Stopped state.
        /// </summary>
        GoToStopped = 0x05
    }
}
