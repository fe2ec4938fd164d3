/*
 * Reads one temperature status byte with sub-command 28. The request carries no data. The first
 * reply byte is stored as-is in TemperatureStatus, and then _dataReceivingFinished is set.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfGetTemperatureStatusCmd", "JdfGetTemperatureStatusCmd", "JdFilterPlatine", "Get temperature status.")]
    public class JdfGetTemperatureStatusCmd : DeviceCmdBase
    {
        [Property("TemperatureStatus", "TemperatureStatus", "Parameter", "Gets the temperature status.", IsReadonly = true)]
        public byte TemperatureStatus { get; private set; }

        public JdfGetTemperatureStatusCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 28;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // The payload is always empty; this class has no property to send.
            _deviceComProtocol.Data = new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // An empty reply raises the localized ArgumentException, and TemperatureStatus keeps
            // its previous value.
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            TemperatureStatus = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
