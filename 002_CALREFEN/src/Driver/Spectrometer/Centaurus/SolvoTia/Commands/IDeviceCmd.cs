namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands
{
    /// <summary>
    /// Interface description of a CAN command to execute on instrument.
    /// </summary>
    public interface IDeviceCmd
    {
        /// <summary>
        /// Command class for getter set descriptor command.
        /// </summary>
        byte CmdClassGet
        {
            // CmdClassGet and CmdClassSet exist apart from CmdClass, so the get and set of a
            // descriptor can use different class bytes.
            get;
        }

        /// <summary>
        /// Command class for setter set descriptor command.
        /// </summary>
        byte CmdClassSet
        {
            get;
        }

        /// <summary>
        /// Command class of execution command.
        /// </summary>
        byte CmdClass
        {
            get;
        }

        /// <summary>
        /// Command number of execution command.
        /// </summary>
        byte CmdNr
        {
            get;
        }

        /// <summary>
        /// Command sub number of execution command.
        /// </summary>
        byte CmdSubNr
        {
            get;
        }


        /// <summary>
        /// Device id used in 1556 devices.
        /// </summary>
        byte DeviceId
        {
            // The addressing members are settable, unlike the command numbers above, so an
            // existing command can be readdressed.
            set;
            get;
        }

        /// <summary>
        /// Source address in CAN frame.
        /// </summary>
        byte SrcAddr
        {
            set;
            get;
        }

        /// <summary>
        /// Destination address in CAN frame.
        /// </summary>
        byte DestAddr
        {
            set;
            get;
        }

        /// <summary>
        /// Is device id added to data frame for controller addressing. Used in 1556 controllers.
        /// </summary>
        bool IsAddDeviceIDToData
        {
            // Read-only, so the command itself decides whether DeviceId is placed in the data.
            get;
        }

        /// <summary>
        /// Is execution status added to data frame by device framework.
        /// </summary>
        bool IsAddStatusToData
        {
            get;
        }

        /// <summary>
        /// Maximum number of reattempts to execute the command.
        /// If value is zero, only initial command execution attempt is performed.
        /// </summary>
        uint MaxRetryCount
        {
            // Total attempts are MaxRetryCount + 1. For example, 2 allows at most three
            // executions.
            get;
            set;
        }

        /// <summary>
        /// Device command execution status.
        /// </summary>
        ushort Status
        {
            // A raw ushort can hold codes that have no DeviceCmdStatus member. StatusAsEnum is the
            // typed view of the same value.
            get;
        }

        /// <summary>
        /// Device command execution status as enum value.
        /// </summary>
        DeviceCmdStatus StatusAsEnum
        {
            get;
        }

        /// <summary>
        /// Timeout value for command execution in milli seconds.
        /// </summary>
        int TimeoutMs
        {
            // WaitFinished takes its own timeout argument, which need not equal this value.
            get;
            set;
        }

        /// <summary>
        /// Data size amount for received data buffer.
        /// </summary>
        int MaxDataBytes
        {
            // ResetRequest takes the same quantity as an argument.
            get;
            set;
        }

        /// <summary>
        /// Flag if CZCan server should add a message into the device communication pipe.
        /// </summary>
        bool MessageInPipe
        {
            get;
            set;
        }

        /// <summary>
        /// Builds CZCanSendFrame.
        /// </summary>
        /// <returns>CZCanSendFrame.</returns>
        byte[] BuildDeviceComSendFrame();

        /// <summary>
        /// Builds first send frame.
        /// </summary>
        /// <returns>CZCanSendFrame.</returns>
        byte[] BuildCZcanSendData();

        /// <summary>
        /// Execute preparations before command is executed.
        /// </summary>
        void ResetRequest(int maxDataBytes);

        /// <summary>
        /// Is called before a device communication service executes the command. Shall handle all initial command execution setup.
        /// </summary>
        void StartRequest();

        /// <summary>
        /// Is called when a device communication service determines that the device needs time to prepare for command execution.
        /// May handle additional time consuiming command execution preparation that shall happen after StartRequest.
        /// </summary>
        void PreExecution();

        /// <summary>
        /// Call when command execution times out and shall start post execution handling.
        /// </summary>
        /// <param name="isOk">Reference parameter: true if postexecution handling succeeded, false otherwise</param>
        /// <param name="retryCount">Amount of retries to communication. zero for no retries.</param>
        void PostExecution(ref bool isOk, uint retryCount);

        /// <summary>
        /// Call back method for each full frame received by device communication service.
        /// </summary>
        /// <param name="frame">Communication frame without CAN device ID.</param>
        void FrameReceivedHandler(byte[] frame);

        /// <summary>
        /// Start waiting for command execution.
        /// </summary>
        /// <param name="timeoutMs">The timeout</param>
        bool WaitFinished(int timeoutMs);

        /// <summary>
        /// True if wait on request has finished, false if timeout occurred.
        /// </summary>
        bool HasFinished
        {
            // StartRequest comes before PreExecution, and PostExecution runs only after a timeout.
            // HasFinished reflects the outcome of the last wait.
            get;
        }

        /// <summary>
        /// Is command a setter (setter transfers data to device) or a getter (getter reads from device).
        /// </summary>
        bool IsSetCmd
        {
            // Switching direction is allowed only as far as GetCmdBehaviourPossible and
            // SetCmdBehaviourPossible permit.
            get; set;
        }

        /// <summary>
        /// Indicate whether it is allowed to change this command from get to set.
        /// </summary>
        bool GetCmdBehaviourPossible { get; }

        /// <summary>
        /// Indicate whether it is allowed to change this command from set to get.
        /// </summary>
        bool SetCmdBehaviourPossible { get; }
    }
}
