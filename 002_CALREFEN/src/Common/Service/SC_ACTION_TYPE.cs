namespace CALREFEN.Common.Service
{
    /// <summary>
    /// SC_ACTION_TYPE
    /// </summary>
    /// <remarks>http://msdn.microsoft.com/en-us/library/windows/desktop/ms685126(v=vs.85).aspx</remarks>
    public enum SC_ACTION_TYPE
    {
        /// <summary>
        /// No Action.
        /// </summary>
        None = 0,

        /// <summary>
        /// Restart the service.
        /// </summary>
        RestartService = 1,

        /// <summary>
        /// Reboot the computer.
        /// </summary>
        RebootComputer = 2,

        /// <summary>
        /// Run a command.
        /// </summary>
        Run_Command = 3
    }
}
