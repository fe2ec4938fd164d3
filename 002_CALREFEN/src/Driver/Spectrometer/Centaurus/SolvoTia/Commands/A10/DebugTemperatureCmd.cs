/*
 * Builds and parses the device message that sets or reads a debug temperature as a 4-byte float.
 * The constructor fixes the command numbers and starts in set mode. InsertOutgoingDataIntoProtocol
 * fills the outgoing payload from TemperatureInC, and ExtractIncomingData reads the reply back
 * into the same property before signalling _dataReceivingFinished.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.A10
{
    /// <summary>
    /// DebugTemperatureCmd
    /// </summary>
    [Command("DebugTemperatureCmd", "DebugTemperatureCmd", "A10", "Set or get the debug temperature.")]
    public class DebugTemperatureCmd : DeviceCmdBase
    {
        public DebugTemperatureCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x6e;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;
            IsSetCmd = true;
            DeviceId = 1;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
            TemperatureInC = 0f;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // A set request carries the four bytes of TemperatureInC in BitConverter's platform
            // byte order; a get request sends an empty payload.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(TemperatureInC) : new byte[0];
        }

        /// <summary>
        /// Gets or sets the debug temperature.
        /// </summary>
        [Property("TemperatureInC", "TemperatureInC", "Parameter", "Set or get the debug temperature in °C.")]
        public float TemperatureInC { get; set; }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A reply shorter than four bytes throws before TemperatureInC is touched. Longer
            // replies are accepted and the extra bytes are ignored.
            if (dcp.Data.Length < 4)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            TemperatureInC = BitConverter.ToSingle(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
