/*
 * Reads and writes text on a device through the first linked hardware interface, sharing one
 * DataTextCmd between both directions. PreSubcomponentsDeInit copies the addressing properties
 * into the command. OnReading and OnWriting each set the text and the IsSetCmd flag before
 * executing, because the other direction may have changed them. Failures throw
 * DataServiceException with either the device status or the timeout, and calls before
 * initialization do nothing, with reads returning null.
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
    [ComposableTypeAttribute(ComposableKind.TextualOutputChannel, "CenTextualOutputChannel")]
    public class CenTextOutputChannel :
    DuplexMeasurementChannelBase<string, TextualChannelData>, ITextualOutputChannel
    {
        #region Constructor

        public CenTextOutputChannel()
        {
            // Reading is enabled from construction, so the parameter flag built from !CanRead
            // starts as false.
            CanRead = true;
        }

        #endregion

        #region Fields

        protected readonly DataTextCmd _dataTextCmd = new DataTextCmd();

        #endregion

        #region Composable Interface

        [ComposableLink(ComposableKind.HardwareInterface, new[] { "Cen USB", "Cen libusb", "Cen Ethernet" }, 0, 1, 1)]
        public virtual IComposableCollection<ICenInterface> Interfaces { get; set; }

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
        /// Unlike in the input channel, IsSetCmd is not set here, because each read or write sets
        /// it itself.
        /// </summary>
        public override void PreSubcomponentsDeInit()
        {
            base.PreSubcomponentsDeInit();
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

            _dataTextCmd.Text = "";
            // This must be reset here, because a previous write leaves the shared command marked
            // as a set command.
            _dataTextCmd.IsSetCmd = false;
            if (!Interface.ExecuteCmd(_dataTextCmd))
            {
                string msg;
                if ((_dataTextCmd.Status & 0xFFFF) != 0)
                {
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

        protected override void OnWriting(string data)
        {
            // Writes before initialization are dropped without an error, unlike a failed command,
            // which throws.
            if (!IsInitialized)
                return;

            _dataTextCmd.Text = data;
            // Marks the shared command as a set command for this execution; the next read resets
            // the flag.
            _dataTextCmd.IsSetCmd = true;
            if (!Interface.ExecuteCmd(_dataTextCmd))
            {
                string msg;
                // The same rule as for reading applies: nonzero low 16 bits of Status give a
                // device-status message, so 0xABCD0003 shows as 0x0003, and zero low bits are
                // reported as a timeout.
                if ((_dataTextCmd.Status & 0xFFFF) != 0)
                {
                    msg = string.Format("Error writing text channel. Status: 0x{0:X4}".Localize(), _dataTextCmd.Status & 0xFFFF);
                    msg += $" ({_dataTextCmd.StatusAsEnum})";
                }
                else
                {
                    msg = $"Error writing text channel (timeout: {_dataTextCmd.TimeoutMs} ms)";
                }
                throw new DataServiceException(UniqueID, msg, Name);
            }
        }

        #region ITextualInputChannel Members

        public TextualChannelParameter GetTextualChannelParameter()
        {
            // Unlike in the input channel, the flag passed after false comes from !CanRead, so it
            // follows the CanRead setting.
            return new TextualChannelParameter(Name,
                IsInitialized, false, !CanRead, ExtendedChannelType.None);
        }

        #endregion
    }
}
