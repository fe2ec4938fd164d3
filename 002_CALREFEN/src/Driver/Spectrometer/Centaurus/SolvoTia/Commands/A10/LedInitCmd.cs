/*
 * Sends an LED initialisation request with an empty payload and a 10-second timeout, and treats
 * any reply as completion.
 */
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.A10
{
    /// <summary>
    /// LedInitCmd
    /// </summary>
    [Command("LedInitCmd", "LedInit", "A10", "Initializes the leds")]
    public class LedInitCmd : DeviceCmdBase
    {
        public LedInitCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x55;
            CmdClassSet = 0x19;
            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
            TimeoutMs = 10000;

            // The empty payload is assigned once here, and InsertOutgoingDataIntoProtocol leaves
            // it alone.
            _deviceComProtocol.Data = new byte[0];
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The reply content is not inspected; MessageInPipe is cleared before completion is
            // signalled.
            MessageInPipe = false;
            _dataReceivingFinished.Set();
        }
    }
}
