/*
 * Reads one status byte for bus timing and usage with sub-command 41. Only a get is possible: no
 * set class is assigned, IsSetCmd is false, and the outgoing payload is always empty. The first
 * reply byte is stored in CanBusStatus before completion is signalled.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfCANBusTimingStateCmd", "JdfCANBusTimingStateCmd", "JdFilterPlatine", "Get bus timing and usage status.")]
    public class JdfCanBusTimingStateCmd : DeviceCmdBase
    {
        [Property("CANBusStatus", "CANBusStatus", "Parameter", "Get bus timing and usage status.", IsReadonly = true)]
        public byte CanBusStatus { get; private set; }

        public JdfCanBusTimingStateCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 41;
            CmdClassGet = 24;
            IsSetCmd = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            _deviceComProtocol.Data = new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The null-conditional check turns a null reply or a null data block into an
            // ArgumentException instead of a NullReferenceException.
            if (dcp?.Data == null || dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            // Only the first byte is used; any further reply bytes are dropped.
            CanBusStatus = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
