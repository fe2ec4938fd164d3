/*
 * Sends or queries the lock flag of one device property service. In set mode the payload is the
 * 2-byte service ID followed by the lock byte; in get mode only the service ID is sent. The reply
 * in either mode must hold at least 3 bytes. It is parsed back into ServiceID and Lock, and then
 * the wait handle is set.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(DevicePropertyLockCmd), "DevicePropertyLock", "Device Management", "Lock or unlock the device properties servic at the device (firmware)")]
    public class DevicePropertyLockCmd : DeviceCmdBase
    {
        #region Properties

        [Property("ServiceID", "Service ID", "Parameter", "The service ID")]
        public UInt16 ServiceID { get; set; }

        [Property("Lock", "Lock", "Parameter", "The lock (0 = unlocked, 1 = locked)")]
        public byte Lock { get; set; }

        #endregion

        #region Constructors

        public DevicePropertyLockCmd()
        {
            CmdNr = 0xB0;           // 176
            CmdSubNr = 0x83;        // 131
            CmdClassGet = 0x18;     // 24
            CmdClassSet = 0x19;     // 25
            // The command defaults to set, but both command classes are configured. Setting
            // IsSetCmd to false turns it into a query of the current lock state.
            IsSetCmd = true;

            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            ServiceID = 0;
            Lock = 0;
        }

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            if (IsSetCmd)
            {
                // Set payload layout: ServiceID in bytes 0-1 and Lock in byte 2.
                _deviceComProtocol.Data = new byte[2 + 1];
                // Service ID
                Array.Copy(BitConverter.GetBytes(ServiceID), 0, _deviceComProtocol.Data, 0, 2);
                // Lock
                _deviceComProtocol.Data[2] = Lock;
            }
            else
            {
                // Service ID
                _deviceComProtocol.Data = BitConverter.GetBytes(ServiceID);
            }
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Both modes expect the same 3-byte reply. A shorter reply throws and the wait handle
            // is not set.
            if (dcp.Data.Length < 2 + 1)
            {
                throw new ArgumentException("To few bytes in data block".Localize());
            }

            int index = 0;
            ServiceID = BitConverter.ToUInt16(dcp.Data, index);
            index += 2;
            Lock = dcp.Data[index];

            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
