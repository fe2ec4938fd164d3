/*
 * Describes a device reached over USB; ConnectionInfo returns UsbName, which the constructor sets
 * and callers may change.
 */
namespace CALREFEN.Driver.DeviceHandling
{
    public class UsbDeviceDescription : DeviceDescription
    {
        public string UsbName { get; set; }

        public override string ConnectionInfo
        {
            get { return UsbName; }
        }
        
        public UsbDeviceDescription(DeviceClass deviceClass, string deviceType, string name, string description, string usbName) : base(deviceClass, deviceType, name, description)
        {
            UsbName = usbName;
        }
    }
}
