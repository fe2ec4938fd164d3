/*
 * Sets or reads a descriptor lock byte. A write sends Lock as a one-byte payload and a read sends
 * nothing. The reply's first byte always becomes the new Lock, and when three or more bytes
 * arrive, bytes 1-2 supply a status word.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Converter;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Descriptor
{
    /// <summary>
    /// LockDescriptorCmd
    /// </summary>
    [Command("LockDescriptorCmd", "LockDescriptorCmd", "Descriptor", "Command lock the descriptor on the device.")]
    public class LockDescriptorCmd : DeviceCmdBase
    {
        public LockDescriptorCmd()
        {
            CmdNr = 0x15;
            CmdSubNr = 32;
            CmdClassGet = 0x18;
            CmdClassSet = 0x19;

            IsSetCmd = true;
            Lock = 0;
            TimeoutMs = 2000;
        }

        protected override void InsertOutgoingDataIntoProtocol()
        {
            _deviceComProtocol.Data = IsSetCmd ? new[] { Lock } : new byte[0];
        }

        /// <summary>
        /// Gets or sets the look.
        /// </summary>
        [Property("Lock", "Lock", "Parameter", "Gets or sets the look.")]
        public byte Lock { get; set; }

        protected override void ExtractIncomingData(DeviceComProtocol dcp)
        {
            // An empty reply throws before Status or Lock change.
            if (dcp.Data.Length < 1)
            {
                throw new ArgumentException("Too few bytes in data block".Localize());
            }

            if (dcp.Data.Length >= 3)
            {
                // The status word starts at index 1, after the lock byte, and passes through
                // ByteConverter.Swap.
                Status = ByteConverter.Swap(BitConverter.ToUInt16(dcp.Data, 1));
                // A status whose low byte is 0xad becomes success only when the Lock in effect
                // before this reply is non-zero. Lock is overwritten only after this check, so
                // moving that assignment up would change the outcome.
                if ((Status & 0xff) == 0xad)
                {
                    if (Lock != 0)
                        Status = ReturnValue_NoError;
                }
            }
            else
            {
                // Replies of one or two bytes carry no status word and count as success.
                Status = ReturnValue_NoError;
            }

            Lock = dcp.Data[0];
            _dataReceivingFinished.Set();
        }
    }
}
