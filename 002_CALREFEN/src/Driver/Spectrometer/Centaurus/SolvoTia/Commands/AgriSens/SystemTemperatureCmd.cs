/*
 * Reads a temperature from the device as a 4-byte float. The command starts in get mode with set
 * behaviour marked as not possible. TemperatureInC has a private setter, so only a parsed reply
 * changes it.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.AgriSens
{
    /// <summary>
    /// SystemTemperatureCmd
    /// </summary>
    [Command("SystemTemperatureCmd", "SystemTemperatureCmd", "AgriSens", "Get system temperature.")]
    public class SystemTemperatureCmd : DeviceCmdBase
    {
        public SystemTemperatureCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x73;
            CmdClassGet = 0x18;
            IsSetCmd = false;
            SetCmdBehaviourPossible = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
            TemperatureInC = 0f;
            // The empty payload is assigned once here because InsertOutgoingDataIntoProtocol
            // writes nothing.
            _deviceComProtocol.Data = new byte[0];
        }

        [Property("TemperatureInC", "TemperatureInC", "Parameter", "Gets the temperature in °C.", IsReadonly = true)]
        public float TemperatureInC { get; private set; }

        protected override void InsertOutgoingDataIntoProtocol()
        {
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Replies shorter than four bytes throw and keep the old temperature. Extra bytes are
            // ignored.
            if (dcp.Data.Length < 4)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            TemperatureInC = BitConverter.ToSingle(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
