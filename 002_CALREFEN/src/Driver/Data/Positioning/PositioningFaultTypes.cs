namespace CALREFEN.Driver.Data.Positioning
{
    /// <summary>
    ///     Describes an possible error of the axis controller system
    /// </summary>
    public enum PositioningFaultTypes
    {
        /// <summary>
        /// No error
        /// </summary>
        NoError = 0,

        /// <summary>
        ///     Operation not supported while running
        /// </summary>
        OperationNotSupportedWhileRunning = -1,
        /// <summary>
        /// Negative codes come from software checks; 50 and up are communication faults, 105 and up
        /// emergency and park, 997 and up path and recovery states.
        /// </summary>
        PathNotSet = -2,



        // Communication Errors
        /// <summary>
        ///     Communication error without specification
        /// </summary>
        CommunicationError = 50,

        /// <summary>
        ///     Communication error with OPC
        /// </summary>
        CommunicationErrorOPC,

        /// <summary>
        ///     Communication error with PROFIBUS
        /// </summary>
        CommunicationErrorPROFIBUS,
        
        /// <summary>
        ///     other error
        /// </summary>
        UnknownFault = -100,

        // Hardware-Errors
        /// <summary>
        ///     The path cannot be set while moving
        /// </summary>
        CannotSetPathWhileMoving = 997,

        /// <summary>
        ///     Recovering after being in an error state.
        /// </summary>
        RecoveringAfterError = 998,

        /// <summary>
        ///     Has recovered from error
        /// </summary>
        RecoveringAfterErrorCompleted = 999,

        /// <summary>
        ///     Error has occured emergency stop
        /// </summary>
        EmergencyStop = 105,

        /// <summary>
        ///     The unit has not responded to the emergency acknowledge request
        /// </summary>
        EmergencyStopAcknowledgeTimeout,

        /// <summary>
        ///     The unit has moved into park position
        /// </summary>
        Park,

        /// <summary>
        ///     A fatal error has occured. You probably have to do a
        ///     power cycle on the positioning system to get back in business.
        /// </summary>
        CriticalError = 1000
    }
}
