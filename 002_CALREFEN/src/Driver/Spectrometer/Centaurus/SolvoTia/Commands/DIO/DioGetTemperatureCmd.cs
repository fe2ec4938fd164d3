/*
 * Reads a temperature from the device using the empty request payload set in the constructor.
 * ExtractIncomingData converts the first four reply bytes into TemperatureInC and then signals
 * that receiving is done.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DIO
{
    [Command("DioGetTemperatureCmd", "DioGetTemperatureCmd", "DIO", "Get the temperature.")]
    public class DioGetTemperatureCmd : DeviceCmdBase
    {
        public DioGetTemperatureCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x2b;
            CmdClassGet = 0x18;
            IsSetCmd = false;
            SetCmdBehaviourPossible = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;

            TemperatureInC = 0.0f;

            _deviceComProtocol.Data = new byte[0];
        }

        /// <summary>
        /// Returns the temperature in °C
        /// </summary>
        [Property("TemperatureInC", "TemperatureInC", "Parameter", "Returns the temperature in °C")]
        public float TemperatureInC { get; private set; }

        protected override void InsertOutgoingDataIntoProtocol()
        {
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A float needs four bytes. A shorter reply throws and leaves TemperatureInC at its
            // last value.
            if (dcp.Data.Length < 4)
                throw new ArgumentException("Too few bytes in data block".Localize());

            // The bytes are read as a single-precision float in machine byte order. For example,
            // 00 00 C8 41 on little-endian hardware is 25.0.
            TemperatureInC = BitConverter.ToSingle(dcp.Data, 0);

            _dataReceivingFinished.Set();
        }
    }
}
