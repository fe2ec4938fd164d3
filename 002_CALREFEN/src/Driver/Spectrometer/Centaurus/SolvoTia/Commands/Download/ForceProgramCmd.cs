/*
 * Sets the force-program flag that DownloadService sends before resetting a device after flashing.
 * It sends no payload and turns the reply into a status word; a failed execution or a non-zero
 * status aborts the download.
 */
using System;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{
    [Command("ForceProgramCmd", "ForceProgramCmd", "Download", "Force program.")]
    public class ForceProgramCmd : DeviceCmdBase
    {
        public ForceProgramCmd()
        {
            CmdNr = 14;
            CmdSubNr = 37; // ForceProgram
            CmdClassSet = 25;
            IsSetCmd = true;
            GetCmdBehaviourPossible = false;
            TimeoutMs = 2500; // RST44-1282: for single channel sensors, the reset can need up to 2344ms (i.e. > 1000ms)          
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Status is read as in ForceDownloadCmd: two or more bytes as a 16-bit value, one byte
            // widened, none as 0.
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
