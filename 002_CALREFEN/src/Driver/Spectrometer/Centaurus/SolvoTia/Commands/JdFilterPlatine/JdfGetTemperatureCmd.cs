/*
 * Reads a signed 16-bit temperature, in °C according to its property description, with sub-command
 * 20. The request is empty, and the first two reply bytes are converted to a short.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfGetTemperatureCmd", "JdfGetTemperatureCmd", "JdFilterPlatine", "Get temperature.")]
    public class JdfGetTemperatureCmd : DeviceCmdBase
    {
        [Property("Temperature", "Temperature", "Parameter", "Gets the temperature in °C.", IsReadonly = true)]
        public short Temperature { get; private set; }

        public JdfGetTemperatureCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 20;
            CmdClassGet = 24;
            CmdClassSet = 25;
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
            // ToInt16 needs two bytes; extra bytes are ignored.
            if (dcp.Data.Length < 2)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            // The value is signed, so F6 FF gives -10 on a little-endian host rather than 65526.
            Temperature = BitConverter.ToInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
