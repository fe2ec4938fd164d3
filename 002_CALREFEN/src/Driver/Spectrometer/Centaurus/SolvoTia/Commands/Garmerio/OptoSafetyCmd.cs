/*
 * Sets or reads the measurement location after an edge, in milliseconds, as one 16-bit value. A
 * set request sends AfterMs, or 1000 when it is null. A read request is empty, and the first two
 * reply bytes are stored back in AfterMs.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using System;
using CALREFEN.Common;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio
{
    [Command("OptoSafetyCmd", "OptoSafetyCmd", "Garmerio", "Gets or sets the measurement location after edge.")]
    public class OptoSafetyCmd : DeviceCmdBase
    {
        /// <summary>
        /// Gets or sets the measurement location after edge in ms (zeitlich).
        /// </summary>
        [Property("AfterMs", "AfterMs", "Parameter", "Gets or sets the measurement location after edge in ms (zeitlich).")]
        public ushort? AfterMs { get; set; }

        public OptoSafetyCmd()
        {
            CmdNr = 0xb0;
            CmdSubNr = 0x95;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            IsAddDeviceIDToData = true;
            IsAddStatusToData = true;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            // 1000 fits a ushort, so the ?? result stays ushort and the payload is two bytes: E8
            // 03 on little-endian hardware.
            _deviceComProtocol.Data = IsSetCmd ? BitConverter.GetBytes(AfterMs ?? 1000) : new byte[0];
        }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // Fewer than two bytes throws and leaves AfterMs unchanged.
            if (dcp.Data.Length < 2)
                throw new ArgumentException("Too few bytes in data block".Localize());

            // After a successful reply, AfterMs is never null.
            AfterMs = BitConverter.ToUInt16(dcp.Data, 0);

            _dataReceivingFinished.Set();
        }
    }
}
