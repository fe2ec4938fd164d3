/*
 * Sends a clear-all-descriptors request in set mode only and turns the reply into a Status code.
 * The reply is read in three cases: two or more bytes give a status word, an empty reply counts as
 * success, and a single byte yields the fixed code 0xfffe.
 */
using System;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor
{
    /// <summary>
    /// ClearAllDescriptorsCmd
    /// </summary>
    [Command("ClearAllDescriptorsCmd", "ClearAllDescriptorsCmd", "Descriptor", "Clears all descriptors.")]
    public class ClearAllDescriptorsCmd : DeviceCmdBase
    {
        public ClearAllDescriptorsCmd()
        {
            CmdNr = 0x15;
            CmdSubNr = 30;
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
            if (dcp.Data.Length >= 2)
            {
                // Only the first two bytes are used. They are read by BitConverter and then passed
                // through ByteConverter.Swap.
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
