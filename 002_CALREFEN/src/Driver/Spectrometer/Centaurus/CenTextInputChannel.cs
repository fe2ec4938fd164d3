/*
 * Reads text from a device through the first linked hardware interface using a single DataTextCmd.
 * PreSubcomponentsDeInit copies the addressing properties into the command and marks it as a read.
 * OnReading then executes it with cleared text, returning the device's text or throwing with a
 * status or timeout message. Reads before initialization return null.
 */
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DeviceManagement;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableTypeAttribute(ComposableKind.TextualInputChannel, "CenTextualInputChannel")]
    public class CenTextInputChannel :
    MeasurementChannelBase<TextualChannelData>, ITextualInputChannel
    {
        #region Fields

        protected readonly DataTextCmd _dataTextCmd = new DataTextCmd();

        #endregion

        #region Composable Interface

        [ComposableLink(ComposableKind.HardwareInterface, new[] { "Cen USB", "Cen libusb", "Cen Ethernet" }, 0, 1, 1)]
        public virtual IComposableCollection<ICenInterface> Interfaces { get; set; }

        /// <summary>
        /// The CAN address is limited to 1–127, while the other byte properties span 0–255.
        /// </summary>
        [Property("CanAddress", "CAN Address", "Hardware Reference", "", (byte)1, (byte)1, (byte)127)]
        public virtual byte CanAddress { get; set; }

        [Property("DeviceId", "Device Id", "Hardware Reference", "", (byte)0, (byte)0, (byte)255)]
        public virtual byte DeviceId { get; set; }

        [Property("Mode", "Mode", "Hardware Reference", "", (byte)0, (byte)0, (byte)255)]
        public virtual byte Mode { get; set; }

        [Property("Channel", "Channel", "Hardware Reference", "", (byte)0, (byte)0, (byte)255)]
        public virtual byte Channel { get; set; }

        #endregion

        internal ICenInterface Interface => Interfaces.FirstOrDefault();

        #region DeviceBase Overrides

        /// <summary>
        /// OnReading sets none of these fields, so reads use whatever values were last copied here.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            base.PreSubcomponentsDeInit();

            _dataTextCmd.IsSetCmd = false;
            _dataTextCmd.Mode = Mode;
            _dataTextCmd.Channel = Channel;
            _dataTextCmd.DestAddr = CanAddress;
            _dataTextCmd.DeviceId = DeviceId;
        }

        #endregion

        protected override TextualChannelData OnReading()
        {
            if (!IsInitialized)
                return null;

            // Text is cleared before each read because the command object still holds the previous
            // execution's text.
            _dataTextCmd.Text = "";
            if (!Interface.ExecuteCmd(_dataTextCmd))
            {
                string msg;
                // Only the low 16 bits of Status are checked. A status of 0x00010005 gives 0x0005
                // and a device-status message, while zero low bits are reported as a timeout.
                if ((_dataTextCmd.Status & 0xFFFF) != 0)
                {
                    // The format text is localized before the number is inserted; the enum name
                    // appended after it is not localized.
                    msg = string.Format("Error reading text channel. Status: 0x{0:X4}".Localize(), _dataTextCmd.Status & 0xFFFF);
                    msg += $" ({_dataTextCmd.StatusAsEnum})";
                }
                else
                {
                    msg = $"Error reading text channel (timeout: {_dataTextCmd.TimeoutMs} ms)";
                }
                throw new DataServiceException(UniqueID, msg, Name);
            }

            return new TextualChannelData(UniqueID, Name, CalrefenDateTime.Now, _dataTextCmd.Text);
        }

        #region ITextualInputChannel Members

        public TextualChannelParameter GetTextualChannelParameter()
        {
            return new TextualChannelParameter(Name,
                IsInitialized, true, false, ExtendedChannelType.None);
        }

        #endregion
    }
}
