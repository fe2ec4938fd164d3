/*
 * Queries the download state of one memory of a device. The request holds the memory number, and
 * the reply echoes it together with a state byte. DownloadService forces download mode on state 0,
 * expects 255 once in download mode, and treats 1 as component not found.
 */
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Download
{
    [Command("GetDownloadStateCmd", "GetDownloadStateCmd", "Download", "get download state.")]
    public class GetDownloadStateCmd : DeviceCmdBase
    {
        [Property("DownloadState", "DownloadState", "Parameter", "Gets the state of the download.")]
        public byte DownloadState { get; private set; }


        [Property("MemNumber", "MemNumber", "Parameter", @"Gets or sets the memory number:
        Speicher des Mikrocontrollers -> Memnumber 1;
        Speicher des FPGA (auf SI) -> Memnumber 4;
        Speicher des FPGA (DIO Board 1) -> Memnumber 5;
        Speicher des FPGA (DIO Board 2) -> Memnumber 6;
        Speicher des FPGA (Kanal 3/4) -> Memnumber 7;
        Speicher des FPGA (Kanal 5/6) -> Memnumber 8;")]
        public byte MemNumber { get; set; }

        public GetDownloadStateCmd()
        {
            CmdNr = 14;
            CmdSubNr = 0; // GetDownloadState
            CmdClassGet = 24;
            IsSetCmd = false;
            SetCmdBehaviourPossible = false;
            MemNumber = 0;
            DownloadState = 0;
            TimeoutMs = 2000;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // Cleared before every send, so a reply shorter than two bytes leaves state 0 and not
            // a value from an earlier send. DownloadService sends the same object several times.
            DownloadState = 0;

            _deviceComProtocol.Data = new byte[1];
            _deviceComProtocol.Data[0] = MemNumber;
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            if (dcp.Data.Length > 1)
            {
                // The echoed first byte overwrites MemNumber, so any resend asks for the memory
                // the device reported.
                MemNumber = dcp.Data[0];
                DownloadState = dcp.Data[1];
            }

            _dataReceivingFinished.Set();
        }
    }
}
