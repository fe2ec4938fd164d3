/*
 * Asks a device to switch into download mode. The request carries no payload, and the reply yields
 * only a status word, which DownloadService.EnsureDownloadMode requires to be 0.
 */
using System;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{
    [Command("ForceDownloadCmd", "ForceDownloadCmd", "Download", "Force download.")]
    public class ForceDownloadCmd : DeviceCmdBase
    {
        public ForceDownloadCmd()
        {
            CmdNr = 14;
            CmdSubNr = 1; // Force Download
            CmdClassSet = 25;
            IsSetCmd = true;
            GetCmdBehaviourPossible = false;
            TimeoutMs = 5000;            
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Two or more reply bytes give a 16-bit status through BitConverter, a single byte is
            // widened, and an empty reply counts as status 0, so it passes as success.
            if (dcp.Data.Length > 1)
            {
                Status = BitConverter.ToUInt16(dcp.Data, 0);
            }
            else if (dcp.Data.Length == 1)
            {
                Status = (ushort)(dcp.Data[0]);
            }
            else
            {
                Status = (ushort)0;
            }

            _dataReceivingFinished.Set();
        }
    }
}
