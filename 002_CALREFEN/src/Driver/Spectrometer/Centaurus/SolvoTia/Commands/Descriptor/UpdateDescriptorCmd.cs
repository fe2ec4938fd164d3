/*
 * Sends an update-descriptor request in set mode only and turns the reply into Status. Two or more
 * reply bytes give a status word from ByteConverter.Swap, an empty reply counts as success, and a
 * single byte yields 0xfffe.
 */
using System;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor
{
    /// <summary>
    /// UpdateDescriptorCmd
    /// </summary>
    [Command("UpdateDescriptorCmd", "UpdateDescriptorCmd", "Descriptor", "Command update the descriptor on the device.")]
    public class UpdateDescriptorCmd : DeviceCmdBase
    {
        public UpdateDescriptorCmd()
        {
            CmdNr = 0x15;
            CmdSubNr = 0x1f;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            // Get behaviour is marked as not possible, and no get command class is assigned.
            GetCmdBehaviourPossible = false;
            TimeoutMs = 2000;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Only the first two bytes are read; anything after them is ignored.
            if (dcp.Data.Length >= 2)
            {
                Status = ByteConverter.Swap(BitConverter.ToUInt16(dcp.Data, 0));
            }
            else if (dcp.Data.Length == 0)
            {
                Status = ReturnValue_NoError;
            }
            else
            {
                Status = 0xfffe;
            }
            _dataReceivingFinished.Set();
        }
    }
}
