/*
 * Sends a set-only request packing a service ID, a mode byte and a hash into 7 bytes, then reads
 * the same three fields back from the reply. It uses the same layout as the clear command but a
 * different sub-number and a much longer timeout. ExtractIncomingData sets the wait handle after
 * parsing.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command(nameof(DevicePropertyUpdateCmd), "DevicePropertyUpdate", "Device Management", "Executes the persistence process for the previous submitted device properties")]
    public class DevicePropertyUpdateCmd : DeviceCmdBase
    {
        #region Properties

        [Property("ServiceID", "Service ID", "Parameter", "The service ID")]
        public UInt16 ServiceID { get; set; }

        [Property("Mode", "Mode", "Parameter", "The mode")]
        public byte Mode { get; set; }

        [Property("Hash", "Hash", "Parameter", "The hash")]
        public UInt32 Hash { get; set; }

        #endregion

        #region Constructors

        public DevicePropertyUpdateCmd()
        {
            CmdNr = 0xB0;           // 176
            CmdSubNr = 0x84;        // 132
            CmdClassSet = 0x19;     // 25
            IsSetCmd = true;
            GetCmdBehaviourPossible = false;

            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            // bei Mode - 0x02 --> braucht lange
            TimeoutMs = 70000;

            ServiceID = 0;
            Mode = 0;
            Hash = 0;
        }

        #endregion

        #region Protected Methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Payload layout: ServiceID in bytes 0-1, Mode in byte 2 and Hash in bytes 3-6.
            _deviceComProtocol.Data = new byte[2 + 1 + 4];

            // Service ID
            Array.Copy(BitConverter.GetBytes(ServiceID), 0, _deviceComProtocol.Data, 0, 2);

            // Mode
            _deviceComProtocol.Data[2] = Mode;

            // Hash
            Array.Copy(BitConverter.GetBytes(Hash), 0, _deviceComProtocol.Data, 3, 4);
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A reply shorter than 7 bytes throws. Otherwise the parsed Mode and Hash overwrite
            // the values that were sent.
            if (dcp.Data.Length < 2 + 1 + 4)
            {
                throw new ArgumentException("To few bytes in data block".Localize());
            }

            int index = 0;
            ServiceID = BitConverter.ToUInt16(dcp.Data, index);
            index += 2;
            Mode = dcp.Data[index];
            index += 1;
            Hash = BitConverter.ToUInt32(dcp.Data, index);

            _dataReceivingFinished.Set();
        }

        #endregion
    }
}
