namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// Represents the ADS command ID.
    /// </summary>
    public enum AdsCommandId : ushort
    {
        /// <summary>
        /// Read device info (Command ID = 1).
        /// </summary>
        ReadDeviceInfo = 1,
        /// <summary>
        /// Read data (Command ID = 2).
        /// </summary>
        Read = 2,
        /// <summary>
        /// Write data (Command ID = 3).
        /// </summary>
        Write = 3,
        /// <summary>
        /// Read state (Command ID = 4).
        /// </summary>
        ReadState = 4,
        /// <summary>
        /// Write control (Command ID = 5).
        /// </summary>
        WriteControl = 5,
        /// <summary>
        /// Add device notification (Command ID = 6).
        /// </summary>
        AddDeviceNotification = 6,
        /// <summary>
        /// Delete device notification (Command ID = 7).
        /// </summary>
        DeleteDeviceNotification = 7,
        /// <summary>
        /// Device notification (Command ID = 8).
        /// </summary>
        DeviceNotification = 8,
        /// <summary>
        /// Read + write (Command ID = 9).
        /// </summary>
        ReadWrite = 9
    }

    /// <summary>
    /// Represents the index group within the communication channel.
    /// </summary>
    public enum AdsIdxGroup : uint
    {
        /// <summary>
        /// Generic register to be used with ASD_CID_WRITE or ADS_CID_READ command.
        /// </summary>
        Register = 0x0,

        // @formatter:off
        /// <summary>
        /// Read via ADS.
        /// </summary>
        Read = 0xF020,
        /// <summary>
        /// Write via ADS.
        /// </summary>
        Write = 0xF030
        // @formatter: on
    }

    /// <summary>
    /// Represents the ADS state.
    /// </summary>
    public enum AdsStateEnum : ushort
    {
        /// <summary>
        /// Invalid is 0 and each later member counts up by one: Idle is 1, Run is 5, Stop is 6,
        /// Error is 11 and Reconfig is 16. Inserting or reordering a member shifts every value
        /// after it, so new members belong at the end.
        /// </summary>
        Invalid = 0,
        Idle,
        Reset,
        Init,
        Start,
        Run,
        Stop,
        SaveCfg,
        LoadCfg,
        Powerfailure,
        Powergood,
        Error,
        Shutdown,
        Suspend,
        Resume,
        Config,
        Reconfig
    }
}
