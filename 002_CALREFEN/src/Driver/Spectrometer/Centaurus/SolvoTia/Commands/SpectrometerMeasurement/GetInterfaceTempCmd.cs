using System;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerMeasurement
{
    /// <summary>
    /// Get device temperature
    /// </summary>
    [Command("GetInterfaceTempCmd", "GetInterfaceTempCmd", "SpectrometerMeasurement",
        "Get interface temperature.")]
    public class GetInterfaceTempCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets the temperature in C.
        /// </summary>
        /// <value>
        /// The temperature in C.
        /// </value>
        [Property("TemperatureInC", "TemperatureInC", "Parameter", "Gets the temperature in °C.", IsReadonly = true)]
        public double TemperatureInC { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetInterfaceTempCmd" /> class.
        /// </summary>
        public GetInterfaceTempCmd()
        {
            CmdNr = 0xB0;
            CmdSubNr = 0x45;
            CmdClassGet = 0x18;
            // The setter checks the get class, so CmdClassGet must be assigned before this line.
            IsSetCmd = false;
            // Explicitly disables set behaviour, because no set class exists and a later
            // assignment of IsSetCmd = true must throw.
            SetCmdBehaviourPossible = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
            TemperatureInC = 0;
            // The request never carries any payload; InsertOutgoingDataIntoProtocol leaves this
            // empty array in place.
            _deviceComProtocol.Data = new byte[0];
        }

        /// <summary>
        /// Insert data into outgoing protocol
        /// </summary>
        protected override void InsertOutgoingDataIntoProtocol()
        {
            //nothing to do here
        }

        /// <summary>
        /// Extracts the incoming data.
        /// </summary>
        /// <param name="dcp">The DeviceComProtocol.</param>
        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // The temperature is an 8-byte double in host byte order.
            if (dcp.Data.Length < 8)
            {
                throw new System.ArgumentException("Too few bytes in data block".Localize());
            }
            TemperatureInC = BitConverter.ToDouble(dcp.Data, 0);
            _dataReceivingFinished.Set();            // frame completely received
        }
    }
}
