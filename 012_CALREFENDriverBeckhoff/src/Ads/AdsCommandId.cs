namespace CALREFEN.Driver.Beckhoff.Ads
{
    /// <summary>
    /// ADS-specific enumeration for the different command-IDs (ADS-protocol, Vol. 2, S. 23 Tabelle 1)
    /// </summary>
    public enum AdsCommandId : ushort
    {
        /// <summary>
        /// ReadDeviceInfo: Reads the name and the version number of the ADS-device
        /// </summary>
        ReadDeviceInfo = 0x0001,

        /// <summary>
        /// Read: Reads data synchronously from an ADS-Device
        /// </summary>
        Read = 0x0002,

        /// <summary>
        /// Write: Writes data synchronously from an ADS-Device
        /// </summary>
        Write = 0x0003,

        /// <summary>
        /// ReadState: Reads status from an ADS-device
        /// </summary>
        ReadState = 0x0004,

        /// <summary>
        /// WriteControl: Change the ADS-Status and the device-status of an ADS-Device
        /// </summary>
        WriteControl = 0x0005,

        /// <summary>
        /// AddDeviceNotification: Notification request of a variable
        /// </summary>
        AddDeviceNotification = 0x0006,

        /// <summary>
        /// DeleteDeviceNotification: Deletion of a variable notification
        /// </summary>
        DeleteDeviceNotification = 0x0007,

        /// <summary>
        /// DeviceNotification: Notification of contents of a variable
        /// </summary>
        DeviceNotification = 0x0008,

        /// <summary>
        /// ReadWrite: Writes and reads contents of the variable in an ADS device
        /// </summary>
        ReadWrite = 0x0009
    }
}
