/*
 * Reads the module temperature as a get-only command with an empty request. The reply's first
 * eight bytes are decoded as a double into TemperatureInC, and the completion event is set
 * afterwards.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    [Command("GetModuleTempCmd", "GetModuleTempCmd", "SpectrometerMeasurement", "Gets the temperature in °C.")]
    public class GetModuleTempCmd : DeviceCmdBase
    {
        [Property("TemperatureInC", "TemperatureInC", "Parameter", "Gets the temperature in °C.", IsReadonly = true)]
        public double TemperatureInC { get; private set; }

        #region constructor

        public GetModuleTempCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x44;

            CmdClassGet = 0x18;
            IsSetCmd = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
            SetCmdBehaviourPossible = false;

            TemperatureInC = 0;

            _deviceComProtocol.Data = new byte[0];
        }

        #endregion constructor


        #region methods

        protected override void InsertOutgoingDataIntoProtocol()
        {
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Fewer than 8 bytes throws and leaves TemperatureInC unchanged, which is 0 on a new
            // instance.
            if (dcp.Data.Length < 8)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }
            TemperatureInC = BitConverter.ToDouble(dcp.Data, 0);

            // The event is set only after the temperature is stored, so a woken caller reads the
            // new value.
            _dataReceivingFinished.Set();
        }

        #endregion methods
    }
}
