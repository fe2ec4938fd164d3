using CALREFEN.Driver;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Usb.Legacy
{
    public partial class CZcanService
    {
        /// <summary>
        /// Creates a service for the connection type (Usb or RS232); the transmission unit starts at
        /// the USB data limit.
        /// </summary>
        public CZcanService(DeviceConnectionType connectionType)
        {
            _connectionType = connectionType;
            _executeCmdLockObject = new object();
            MaximumTransmissionUnit = UsbMaximumDataBytes;
        }

        /// <summary>
        /// Opens the USB adapter named by usbNameIpAddress (the first one if null) or, for RS232,
        /// the adapter on the port with the number port.
        /// </summary>
        public bool Open(string usbNameIpAddress, int port)
        {
            if (!IsOpen)
                IsOpen = _connectionType == DeviceConnectionType.RS232 ? OpenRS232(port) : OpenUSB(usbNameIpAddress);
            return IsOpen;
        }

        public bool Close()
        {
            if (IsOpen)
                ClosePort();
            IsOpen = false;
            return true;
        }

        protected virtual void Dispose(bool disposing)
        {
            Close();
        }
    }
}
