/*
 * Sends a set-only reset request for one device property service. The 6-byte payload holds a
 * 2-byte service ID and a 4-byte hash. The reply is parsed back into ServiceID and Hash at the
 * same offsets, and then the wait handle is set so the waiting caller can proceed.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(DevicePropertyResetCmd), "DevicePropertyReset", "Device Management", "Resets the device properties on the device")]
    public class DevicePropertyResetCmd : DeviceCmdBase
    {
        #region Properties

        [Property("ServiceID", "Service ID", "Parameter", "The service ID")]
        public UInt16 ServiceID { get; set; }

        [Property("Hash", "Hash", "Parameter", "The hash")]
        public UInt32 Hash { get; set; }

        #endregion

        #region Constructors

        public DevicePropertyResetCmd()
        {
            CmdNr = 0xB0;           // 176
            CmdSubNr = 0x86;        // 134
            CmdClassSet = 0x19;     // 25
            IsSetCmd = true;
            // Only CmdClassSet is assigned, and get behaviour is disabled to match.
            GetCmdBehaviourPossible = false;

            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            // Allows 30000 ms for the reply, the same as the clear command.
            TimeoutMs = 30000;

            ServiceID = 0;
            Hash = 0;
        }

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Payload layout: ServiceID in bytes 0-1 and Hash in bytes 2-5, both in BitConverter's
            // host byte order.
            _deviceComProtocol.Data = new byte[2 + 4];

            // Service ID
            Array.Copy(BitConverter.GetBytes(ServiceID), 0, _deviceComProtocol.Data, 0, 2);

            // Hash
            Array.Copy(BitConverter.GetBytes(Hash), 0, _deviceComProtocol.Data, 2, 4);
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A reply shorter than 6 bytes throws. Any bytes after offset 5 are ignored.
            if (dcp.Data.Length < 2 + 4)
            {
                throw new ArgumentException("To few bytes in data block".Localize());
            }

            int index = 0;
            ServiceID = BitConverter.ToUInt16(dcp.Data, index);
            index += 2;
            Hash = BitConverter.ToUInt32(dcp.Data, index);

            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
