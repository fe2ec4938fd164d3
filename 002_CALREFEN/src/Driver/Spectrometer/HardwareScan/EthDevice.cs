using System;

namespace CALREFEN.Driver.Spectrometer.HardwareScan
{
    /// <summary>
    /// this class encapsulates ethernet device information
    /// </summary>
    public class EthDevice : EthInterface
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public EthDevice()
            : this("192.168.1.1", "255.255.255.0", string.Empty, new EthInterface())
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceIPAddress">Network Device IP Address</param>
        /// <param name="deviceIPMask">Network Device Subnet Mask</param>
        /// <param name="deviceID">Device Identification Number</param>
        /// <param name="deviceIF">Device Connected Interface</param>
        public EthDevice(string deviceIPAddress, string deviceIPMask, string deviceID, EthInterface deviceIF)
            : base(deviceIF.InterfaceIPV4Address, deviceIF.InterfaceSubnetMask, deviceIF.InterfaceGateway, deviceIF.InterfaceIsDhcpEnabled)
        {
            this.DeviceName = string.Empty;
            this.DeviceID = deviceID;
            this.DeviceIPAddress = deviceIPAddress;
            this.DeviceIPMask = deviceIPMask;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="ethInterface">Interface to be copied</param>
        public EthDevice(EthInterface ethInterface)
            : this()
        {
            this.InterfaceIPV4Address = ethInterface.InterfaceIPV4Address;
            this.InterfaceSubnetMask = ethInterface.InterfaceSubnetMask;
            this.InterfaceGateway = ethInterface.InterfaceGateway;
            this.InterfaceName = ethInterface.InterfaceName;
            this.InterfaceIsDhcpEnabled = ethInterface.InterfaceIsDhcpEnabled;
            this.InterfaceOperationalStatus = ethInterface.InterfaceOperationalStatus;
            this.InterfaceDescription = ethInterface.InterfaceDescription;
        }

        /// <summary>
        /// Gets or sets the ethernet device name
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Gets or sets the device IP address
        /// </summary>
        public string DeviceIPAddress { get; set; }

        /// <summary>
        /// Gets or sets the device IP mask
        /// </summary>
        public string DeviceIPMask { get; set; }

        /// <summary>
        /// Gets or sets the device id
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// Gets or sets a value informing if the instance is locked
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Overrides the <see cref="Object.ToString"/> method
        /// </summary>
        /// <returns>contains information about the device</returns>
        public override string ToString()
        {
            return string.Format("{0} [ {1} ] @ {2}", this.DeviceIPAddress, this.DeviceID, this.InterfaceName);
        }
    }
}
