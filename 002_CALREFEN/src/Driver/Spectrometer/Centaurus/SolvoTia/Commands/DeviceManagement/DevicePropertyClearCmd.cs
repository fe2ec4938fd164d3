/*
 * Sends a set-only request with a 7-byte payload: a 2-byte service ID, a 1-byte clear type and a
 * 4-byte hash. The device replies with the same three fields. InsertOutgoingDataIntoProtocol
 * writes the payload, and ExtractIncomingData parses the reply at the same offsets. After parsing,
 * ExtractIncomingData sets the wait handle so the caller waiting on the command can continue.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(DevicePropertyClearCmd), "DevicePropertyClear", "Device Management", "Cleares the device properties on the device")]
    public class DevicePropertyClearCmd : DeviceCmdBase
    {
        #region Properties

        [Property("ServiceID", "Service ID", "Parameter", "The service ID")]
        public UInt16 ServiceID { get; set; }

        [Property("ClearType", "Clear type", "Parameter", "The clear type (0 = all entries, 1 = all entries with index >= 0x1000 (calibration data))")]
        public byte ClearType { get; set; }

        [Property("Hash", "Hash", "Parameter", "The hash")]
        public UInt32 Hash { get; set; }

        #endregion

        #region Constructors

        public DevicePropertyClearCmd()
        {
            CmdNr = 0xB0;           // 176
            CmdSubNr = 0x85;        // 133
            CmdClassSet = 0x19;     // 25
            IsSetCmd = true;
            // Get behaviour is switched off, so only CmdClassSet is assigned and CmdClassGet is
            // left unset.
            GetCmdBehaviourPossible = false;

            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            // Allows 30000 ms for the reply, twice the 15000 ms used by the property read command.
            TimeoutMs = 30000;

            ServiceID = 0;
            ClearType = 0;
            Hash = 0;
        }

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Payload layout: ServiceID in bytes 0-1, ClearType in byte 2 and Hash in bytes 3-6.
            // BitConverter writes the values in the host's byte order.
            _deviceComProtocol.Data = new byte[2 + 1 + 4];

            // Service ID
            Array.Copy(BitConverter.GetBytes(ServiceID), 0, _deviceComProtocol.Data, 0, 2);

            // Clear type
            _deviceComProtocol.Data[2] = ClearType;

            // Hash
            Array.Copy(BitConverter.GetBytes(Hash), 0, _deviceComProtocol.Data, 3, 4);
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A reply shorter than 7 bytes throws and the wait handle is not set. A longer reply
            // is accepted, and bytes after offset 6 are ignored.
            if (dcp.Data.Length < 2 + 1 + 4)
            {
                throw new ArgumentException("To few bytes in data block".Localize());
            }

            int index = 0;
            ServiceID = BitConverter.ToUInt16(dcp.Data, index);
            index += 2;
            ClearType = dcp.Data[index];
            index += 1;
            Hash = BitConverter.ToUInt32(dcp.Data, index);

            // Setting this event ends the wait for the reply. The throwing path above never
            // reaches it.
            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
