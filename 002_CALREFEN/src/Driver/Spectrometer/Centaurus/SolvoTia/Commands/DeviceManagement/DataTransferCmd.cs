/*
 * Sends a raw byte block to the device and hands any received bytes to a subscriber. The
 * ByteStream setter writes the block straight into the protocol data, which is why
 * InsertOutgoingDataIntoProtocol is empty, so ByteStream must be set before sending. WaitFinished
 * does not wait, and incoming data goes to OnByteStreamReceived rather than to properties.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement
{
    [Command("DataTransferCmd", "DataTransfer", "Device Management", "This command can be used to transfer data (a byte stream) from one endpoint to another endpoint")]
    public class DataTransferCmd : DeviceCmdBase
    {
        /// <summary>
        /// The byte stream to transfer
        /// </summary>
        [Property("ByteStream", "Byte stream", "Parameter", "The byte stream to transfer")]
        public byte[] ByteStream
        {
            // Reading ByteStream gives null. The block is kept only in the protocol data.
            get { return null; }
            set
            {
                // Null is rejected, but an empty array is accepted and stored as is.
                if (value == null)
                    throw new ArgumentException("Byte stream can not be null".Localize());

                _deviceComProtocol.Data = value;
            }
        }

        // This event is fired when the byte stream was received.
        public DeviceComEventHandler OnByteStreamReceived;



        public DataTransferCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0xa0;
            CmdClassSet = 0x1b;
            // The command is set-only: get behaviour is switched off and only CmdClassSet is
            // assigned.
            GetCmdBehaviourPossible = false;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        public override bool WaitFinished(int timeOutMs)
        {
            // The response is not forseen.
            return true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The handler runs only when there is a subscriber and the reply has at least one
            // byte. _dataReceivingFinished is not set on this path.
            if (OnByteStreamReceived != null && dcp.Data != null && dcp.Data.Length > 0)
                OnByteStreamReceived(dcp.Data);
        }
    }
}
