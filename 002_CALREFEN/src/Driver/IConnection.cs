namespace CALREFEN.Driver
{
    /// <summary>
    /// Defines interface of connection to a device
    /// </summary>
    public interface IConnection
    {
        /// <summary>
        /// Device Address (IP-Adress or Device Identifier)
        /// </summary>
        string DeviceAddress { get; set; }

        /// <summary>
        /// Returns Connection Type for the device
        /// </summary>
        DeviceConnectionType ConnectionType { get; }

        /// <summary>
        /// true, if the device is able to Scan for (an) available DeviceAddress
        /// </summary>
        bool CanScanForDeviceAddress { get; }

        /// <summary>
        /// true, if the device is able to change its DeviceAddress
        /// </summary>
        bool CanChangeDeviceAddress { get; }
    }
}
