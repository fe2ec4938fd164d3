/*
 * Queries voltage and current readings. The request payload is always empty, and only a get
 * command class is configured. ExtractIncomingData splits an eight-byte reply into two unsigned
 * 32-bit values and then signals _dataReceivingFinished.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.AgriSens
{
    /// <summary>
    /// SystemPowerCmd
    /// </summary>
    [Command("SystemPowerCmd", "SystemPowerCmd", "AgriSens", "Get current value of lamp voltage and current.")]
    public class SystemPowerCmd : DeviceCmdBase
    {
        public SystemPowerCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x74;
            CmdClassGet = 0x18;
            IsSetCmd = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        [Property("Voltage", "Voltage", "Parameter", "Gets the current voltage in mV.", IsReadonly = true)]
        public UInt32 Voltage { get; protected set; }
        [Property("Current", "Current", "Parameter", "Gets the Current in mA.", IsReadonly = true)]
        public UInt32 Current { get; protected set; }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            _deviceComProtocol.Data = new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Both readings need eight bytes. A shorter reply throws and leaves the previous
            // Voltage and Current unchanged.
            if (dcp.Data.Length < 8)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            // Bytes 0-3 hold the voltage and bytes 4-7 the current, each in BitConverter's
            // platform order; any bytes past index 7 are ignored.
            Voltage = BitConverter.ToUInt32(dcp.Data, 0);
            Current = BitConverter.ToUInt32(dcp.Data, 4);
            _dataReceivingFinished.Set();
        }
    }
}
