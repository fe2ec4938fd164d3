/*
 * Reads four supply voltages in millivolts with sub-command 38. The reply is a 16-byte block of
 * four 32-bit values at offsets 0, 4, 8 and 12. Each value is decoded by GetFourBytesToUint, which
 * reads little-endian data whatever the host byte order. The outgoing payload is not assigned
 * here.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.JdFilterPlatine
{
    [Command("JdfGetSupplyVoltage", "JdfGetSupplyVoltage", "JdFilterPlatine", "Get or set power supply voltage.")]
    public class JdfGetSupplyVoltageCmd : DeviceCmdBase
    {
        [Property("Voltage33", "Voltage33 in mV", "Voltage", "Get voltage parameter in mV.")]
        public uint Voltage33 { get; set; }

        [Property("Voltage12VePC", "Voltage12VePC in mV", "Voltage", "Get voltage parameter in mV.")]
        public uint Voltage12VePC { get; set; }

        [Property("Voltage5V", "Voltage5V in mV", "Voltage", "Get voltage parameter in mV.")]
        public uint Voltage5V { get; set; }

        [Property("Voltage12V", "Voltage12V in mV", "Voltage", "Get voltage parameter in mV.")]
        public uint Voltage12V { get; set; }

        public JdfGetSupplyVoltageCmd()
        {
            CmdNr = 0xB3;
            CmdSubNr = 38;
            CmdClassGet = 24;
            CmdClassSet = 25;
            IsSetCmd = false;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Sixteen bytes cover all four fields; a shorter block would make Array.Copy fail for
            // the later offsets.
            if (dcp.Data.Length < 16)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            Voltage33 = GetFourBytesToUint(dcp.Data, 0);
            Voltage12VePC = GetFourBytesToUint(dcp.Data, 4);
            Voltage5V = GetFourBytesToUint(dcp.Data, 8);
            Voltage12V = GetFourBytesToUint(dcp.Data, 12);
            _dataReceivingFinished.Set();
        }

        /// <summary>
        /// Copies four bytes starting at index and reverses them on a big-endian host, so the
        /// source is always read as little-endian. For example, E4 0C 00 00 gives 0x0CE4 = 3300.
        /// </summary>
        private static uint GetFourBytesToUint(byte[] sourceArray, int index)
        {
            var resultBytes = new byte[4];

            Array.Copy(sourceArray, index, resultBytes, 0, 4);

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(resultBytes);
            }

            return BitConverter.ToUInt32(resultBytes, 0);
        }
    }
}
