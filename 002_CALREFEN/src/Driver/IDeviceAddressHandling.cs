namespace CALREFEN.Driver
{
    /// <summary>
    /// Defines Interface for changing the Address of a device
    /// </summary>
    public interface IDeviceAddressHandling : IConnection
    {
        /// <summary>
        /// Changes the Address of a device and does reconnect the device afterwards
        /// </summary>
        /// <param name="newIpAddress"> new IP Address of the camera</param>
        void ChangeDeviceAddress(string newIpAddress);

        /// <summary>
        /// Returns available (Tcp/Ip or USB) addresses of the device
        /// </summary>
        string[] GetAvailableDeviceAdresses();
    }
}
