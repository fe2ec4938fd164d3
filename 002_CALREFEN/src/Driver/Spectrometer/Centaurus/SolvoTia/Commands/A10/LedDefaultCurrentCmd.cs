/*
 * Sets or reads an LED current value as an unsigned 16-bit number. The constructor fixes the
 * command numbers and defaults to set mode. InsertOutgoingDataIntoProtocol packs TargetCurrent for
 * a set and sends nothing for a get, and ExtractIncomingData overwrites TargetCurrent from the
 * reply and then signals _dataReceivingFinished.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.A10
{
    /// <summary>
    /// LedDefaultCurrentCmd
    /// </summary>
    [Command("LedCurrentCmd", "LedCurrent", "A10", "Set or get the current of the led in mA")]
    public class LedDefaultCurrentCmd : DeviceCmdBase
    {
        public LedDefaultCurrentCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x54;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;
            IsSetCmd = true;
            DeviceId = 1;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
            TargetCurrent = 0;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // A set sends two bytes in platform order, e.g. 500 (0x01F4) gives F4 01 on a
            // little-endian host.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(TargetCurrent) : new byte[0];
        }

        /// <summary>
        /// Sets the target current in mA
        /// </summary>
        [Property("TargetCurrent", "Target current", "Parameter", "The target current in mA")]
        public UInt16 TargetCurrent { get; set; }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // A reply shorter than two bytes throws before TargetCurrent is overwritten, so the
            // old value survives.
            if (dcp.Data.Length < 2)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            TargetCurrent = BitConverter.ToUInt16(dcp.Data, 0);
            _dataReceivingFinished.Set();
        }
    }
}
