/*
 * Describes a device reached over Ethernet, whose ConnectionInfo is its IP address; subnet mask
 * and gateway are settable but not set by the constructor.
 */
namespace CALREFEN.Driver.DeviceHandling
{
    public class EthernetDeviceDescription : DeviceDescription
    {
        public string IpAddress { get; set; }

        public string SubnetMask { get; set; }

        public string GatewayAddress { get; set; }

        public override string ConnectionInfo
        {
            get { return IpAddress; }
        }

        public EthernetDeviceDescription(
            DeviceClass deviceClass, string deviceType,
            string name, string description, string ipAddress) 
            : base(deviceClass, deviceType, name, description)
        {
            IpAddress = ipAddress;
        }
    }
}
