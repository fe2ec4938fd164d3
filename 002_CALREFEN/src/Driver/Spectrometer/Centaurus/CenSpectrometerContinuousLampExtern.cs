/*
 * Drives an external lamp through a single digital output channel, 0, of its device.
 * Initialisation reads the output configuration and then writes output type 0 and a polarity taken
 * from IsHighActive. After that, each SwitchLamp call writes 1 or 0 to the output. Advertising
 * rejects two enabled external lamps on the same frame.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DIO;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Serializer;
using CALREFEN.Driver.Spectrometer.Centaurus.Element;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.SpectrometerContinuousLamp, "Cen Lamp External")]
    public class CenSpectrometerContinuousLampExtern : CenSpectrometerContinuousNot711LampBase
    {
        #region Private

        private readonly DioOutputCmd _digoutCmd = new DioOutputCmd();
        private readonly DioOutputConfigCmd _digoutCfgCmd = new DioOutputConfigCmd();

        #endregion

        #region Properties

        /// <summary>
        /// Written as the polarity register during PostSubcomponentsInit, so a change takes effect
        /// at the next initialization.
        /// </summary>
        [Property("IsHighActive", "High active", "Hardware Reference", "Polarity", false)]
        public bool IsHighActive { get; set; }

        [Property("hasshutter", "Shutter available", "Hardware Reference",
            "Does lamp have a shutter", false, IsVisible = false)]
        public override bool LampHasShutter { get; set; }

        [Property("shutteropendelay", "Shutter open delay in ms", "Switching times",
            "Switching time in milliseconds", 100u, IsVisible = false)]
        public override uint ShutterOpenDelay { get; set; }

        [Property("shutterclosedelay", "Shutter close delay in ms", "Switching times",
            "Switching time in milliseconds", 100u, IsVisible = false)]
        public override uint ShutterCloseDelay { get; set; }

        #endregion

        #region ComposableBase members

        /// <summary>
        /// Configures the output before the base init, stamping DeviceId first so both
        /// configuration commands carry it. Failure at either the read or the write step throws
        /// DataServiceException.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            SetDeviceIdOfCommands();
            _digoutCmd.Channel = 0; // always only a single channel is available for this device
            _digoutCfgCmd.IsSetCmd = false;
            _digoutCfgCmd.MaxRetryCount = 3;
            if (!ExecuteCmd(_digoutCfgCmd))
            {
                throw new DataServiceException(UniqueID, "error getting DO configuration", Name);
            }
            _digoutCfgCmd.TypeReg = 0;
            _digoutCfgCmd.PolReg = IsHighActive ? (ushort)1 : (ushort)0;
            _digoutCfgCmd.IsSetCmd = true;
            // The write is tried once, with no retries, unlike the read before it.
            _digoutCfgCmd.MaxRetryCount = 0;
            if (!ExecuteCmd(_digoutCfgCmd))
            {
                throw new DataServiceException(UniqueID, "error setting DO configuration", Name);
            }
            return base.PostSubcomponentsInit();
        }

        public override void SetDeviceIdOfCommands()
        {
            base.SetDeviceIdOfCommands();

            _digoutCmd.DeviceId = DeviceId;
            _digoutCfgCmd.DeviceId = DeviceId;
        }

        #endregion

        /// <summary>
        /// Every call writes the output, 1 to open the beam and 0 to close it; switchLamp and
        /// switchShutter are not consulted.
        /// </summary>
        protected override void SwitchLamp(bool openMeasuringBeam, bool switchLamp, bool switchShutter)
        {
            _digoutCmd.IsSetCmd = true;
            _digoutCmd.MaxRetryCount = 3;
            _digoutCmd.Value = openMeasuringBeam ? (ushort)1 : (ushort)0;
            if (!ExecuteCmd(_digoutCmd))
            {
                throw new DataServiceException(UniqueID, "error switching lamp", Name);
            }
        }

        /// <summary>
        /// Another external lamp on a different frame passes, as do other types and cases where
        /// either parent device is disabled.
        /// </summary>
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            if (IgnoreAdvertiseAndCheck)
            {
                return;
            }

            if (composable is CenSpectrometerContinuousLampExtern typed)
            {
                if (Frame != typed.Frame)
                {
                    return;
                }

                if (IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
                {
                    throw new DuplicateObjectException(
                        UniqueID,
                        composable.UniqueID,
                        "continuous lamp extern",
                        Name,
                        composable.Name);
                }
            }
        }

        /// <summary>
        /// This device reports no serial number.
        /// </summary>
        public override string ReadSerialNo()
        {
            return string.Empty;
        }

    }
}
