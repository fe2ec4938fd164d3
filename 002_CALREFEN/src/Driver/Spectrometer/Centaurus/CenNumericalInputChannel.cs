/*
 * Reads one numeric value from a device over the first linked hardware interface, addressed by CAN
 * address, device id, mode and channel. One command per transfer width (float, unsigned 8-bit,
 * unsigned 32-bit) is prepared at initialization. Each read picks the command matching
 * TransferMode, runs it as a get and converts its value to a double. A failed command raises a
 * DataServiceException whose message carries the device status or, when there is none, the
 * timeout.
 */
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Babel;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.NumericalInputChannel, "CenNumericalInputChannel")]
    public class CenNumericalInputChannel : NumericalInputChannelBase
    {
        [ComposableLink(ComposableKind.HardwareInterface, new[] { "Cen USB", "Cen libusb", "Cen Ethernet" })]
        public virtual IComposableCollection<ICenInterface> Interfaces { get; set; }


        /// <summary>
        /// Range 0x01 to 0x7f, default 0x01.
        /// </summary>
        [Property("CanAddress", "CAN Address", "Hardware Reference", "", (byte)0x01, (byte)0x01, (byte)0x7f)]
        public virtual byte CanAddress { get; set; }

        /// <summary>
        /// DeviceId, Mode and Channel accept the full byte range and default to 0.
        /// </summary>
        [Property("DeviceId", "Device Id", "Hardware Reference", "", (byte)0x00, (byte)0x00, (byte)0xff)]
        public virtual byte DeviceId { get; set; }

        [Property("Mode", "Mode", "Hardware Reference", "", (byte)0x00, (byte)0x00, (byte)0xff)]
        public virtual byte Mode { get; set; }

        [Property("Channel", "Channel", "Hardware Reference", "", (byte)0x00, (byte)0x00, (byte)0xff)]
        public virtual byte Channel { get; set; }

        [Property("TransferMode", "Transfer mode", "Hardware Reference", "", Transfer.ModeFloat)]
        public Transfer TransferMode { get; set; }

        internal ICenInterface Interface => Interfaces.FirstOrDefault();

        /// <summary>
        /// Addressing is copied into the three commands only here, so property changes made
        /// afterwards are not sent until this method runs again.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();
            _dataFloatCmd.Mode = Mode;
            _dataFloatCmd.Channel = Channel;
            _dataFloatCmd.DestAddr = CanAddress;
            _dataFloatCmd.DeviceId = DeviceId;

            _dataU8Cmd.Mode = Mode;
            _dataU8Cmd.Channel = Channel;
            _dataU8Cmd.DestAddr = CanAddress;
            _dataU8Cmd.DeviceId = DeviceId;

            _dataU32Cmd.Mode = Mode;
            _dataU32Cmd.Channel = Channel;
            _dataU32Cmd.DestAddr = CanAddress;
            _dataU32Cmd.DeviceId = DeviceId;
        }

        protected override NumericalChannelData OnReading()
        {
            if (!IsInitialized)
            {
                return null;
            }

            IDeviceCmd cmd;
            switch (TransferMode)
            {
                case Transfer.ModeU8: cmd = _dataU8Cmd; break;
                case Transfer.ModeU32: cmd = _dataU32Cmd; break;
                // Any TransferMode other than ModeU8 or ModeU32 falls back to the float command.
                default: cmd = _dataFloatCmd; break;
            }

            cmd.IsSetCmd = false;

            if (!Interface.ExecuteCmd(cmd))
            {
                string exceptionMessage;

                // Only the low 16 bits count as status. For example, 0x00010023 is reported as
                // 0x0023, while 0x00010000 counts as no status and is reported as a timeout.
                if ((cmd.Status & 0xFFFF) != 0)
                {
                    exceptionMessage = string.Format("Error reading numerical channel. Status: 0x{0:X4}".Localize(), cmd.Status & 0xFFFF);
                    exceptionMessage += string.Format(" ({0})", cmd.StatusAsEnum);
                }
                else
                {
                    exceptionMessage = string.Format("Error reading numerical channel (timeout: {0} ms)", cmd.TimeoutMs);
                }

                throw new DataServiceException(UniqueID, exceptionMessage, Name);
            }

            double data;
            switch (TransferMode)
            {
                // An 8-bit value is reduced to a flag, so 0 reads as 0 and any other value, such
                // as 7, reads as 1.
                case Transfer.ModeU8: data = _dataU8Cmd.NumericalValue != 0 ? 1 : 0; break;
                case Transfer.ModeU32: data = _dataU32Cmd.NumericalValue; break;
                default: data = _dataFloatCmd.NumericalValue; break;
            }

            // The timestamp is taken after the command has returned.
            return new NumericalChannelData(UniqueID, Name, MeasurementType, CalrefenDateTime.Now, data);
        }

        public override CALREFEN.Driver.Constants.NumericalMeasurementType MeasurementType => CALREFEN.Driver.Constants.NumericalMeasurementType.Unspecified;

        protected readonly DataFloatCmd _dataFloatCmd = new DataFloatCmd();
        protected readonly DataU8Cmd _dataU8Cmd = new DataU8Cmd();
        protected readonly DataU32Cmd _dataU32Cmd = new DataU32Cmd();
    }
}
