/*
 * Adds automatic switch-off to the internal lamp. After a successful init it writes the configured
 * inactivity timeout and enable flag to the lamp. On each switch it reads how long the lamp has
 * been on and how long it has been inactive, and shortens the switching delay by time that has
 * already passed. Forced switching is turned on during the pre-init phase.
 */
using System;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.SpectrometerContinuousLamp, "Cen Lamp Power safe")]
    public class CenSpectrometerContinuousLampPowerSafe : CenSpectrometerContinuousLampIntern
    {
        #region Fields

        /// <summary>
        /// The four commands get DeviceId in SetDeviceIdOfCommands, the same way the base commands
        /// do.
        /// </summary>
        private readonly LampInactivityEnableCmd _lampInactivityEnableCmd = new LampInactivityEnableCmd();

        private readonly LampGetInactivityTimeCmd _lampGetInactivityTimeCmd = new LampGetInactivityTimeCmd();

        private readonly LampInactivityTimeoutCmd _lampInactivityTimeoutCmd = new LampInactivityTimeoutCmd();

        private readonly LampGetOnTimeCmd _lampGetOnTimeCmd = new LampGetOnTimeCmd();

        #endregion Fields

        #region Ctors

        #endregion Ctors

        #region Properties

        /// <summary>
        /// Enabled by default; the value is written to the lamp on each successful init.
        /// </summary>
        [Property("Enabled", "Enabled", "Automatic switch-off",
            "Power safing enabled", true)]
        public bool EnablePowersafe { get; set; }

        /// <summary>
        /// Defaults to 900 s; CheckSwitchingParameters converts it to milliseconds.
        /// </summary>
        [Property("InactivityTimeoutInSeconds", "Inactivity timeout", "Automatic switch-off",
            "Inactivity timeout in seconds", 900)]
        public uint InactivityTimeoutInSeconds { get; set; }

        [ComposableLink(ComposableKind.SpectrometerFrame, "Cen Combined LampMuxLed Frame")]
        public override IComposableCollection<ICenFrame> Frames { get; set; }

        [Property("hasshutter", "Shutter available", "Hardware Reference",
            "Does lamp have a shutter", false, IsVisible = false)]
        public override bool LampHasShutter { get; set; }

        [Property("shutteropendelay", "Shutter open delay in ms", "Switching times",
            "Switching time in milliseconds", 100u, IsVisible = false)]
        public override uint ShutterOpenDelay { get; set; }

        [Property("shutterclosedelay", "Shutter close delay in ms", "Switching times",
            "Switching time in milliseconds", 100u, IsVisible = false)]
        public override uint ShutterCloseDelay { get; set; }
        #endregion Properties

        #region Methods

        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();
            SetDeviceIdOfCommands();
            ForceSwitching = true; // We need to reset the powersafe time before we can test for changed values

        }
        public override bool PostSubcomponentsInit()
        {
            // The timeout is written before the enable flag, and only after a successful base
            // init; either failure throws.
            IsInitialized = base.PostSubcomponentsInit();

            if (IsInitialized)
            {
                _lampInactivityTimeoutCmd.IsSetCmd = true;
                _lampInactivityTimeoutCmd.TimeoutInSeconds = InactivityTimeoutInSeconds;
                if (!Frame.ExecuteCmd(_lampInactivityTimeoutCmd))
                    throw new DataServiceException(UniqueID, "error setting inactivity timeout", Name);

                _lampInactivityEnableCmd.IsSetCmd = true;
                _lampInactivityEnableCmd.InactivityEnabled = EnablePowersafe;
                if (!Frame.ExecuteCmd(_lampInactivityEnableCmd))
                    throw new DataServiceException(UniqueID, "error enabling inactivity", Name);
            }

            return IsInitialized;
        }

        public override void SetDeviceIdOfCommands()
        {
            base.SetDeviceIdOfCommands();

            _lampInactivityEnableCmd.DeviceId = DeviceId;
            _lampGetInactivityTimeCmd.DeviceId = DeviceId;
            _lampInactivityTimeoutCmd.DeviceId = DeviceId;
            _lampGetOnTimeCmd.DeviceId = DeviceId;
        }

        private uint GetLampOnTimeMs()
        {
            // Also allowed while initializing. The lamp reports seconds, converted to
            // milliseconds, e.g. 3 becomes 3000.
            if (!IsInitialized && !_isInitializing)
                throw new NotInitializedException(UniqueID, "", Name);

            if (!Frame.ExecuteCmd(_lampGetOnTimeCmd))
                throw new DataServiceException(UniqueID, "error getting lamp on time", Name);

            return _lampGetOnTimeCmd.TimeInSeconds * 1000;
        }

        private uint GetInactivityTimeMs()
        {
            if (!IsInitialized && !_isInitializing)
                throw new NotInitializedException(UniqueID, "", Name);

            if (!Frame.ExecuteCmd(_lampGetInactivityTimeCmd))
                throw new DataServiceException(UniqueID, "error getting inactivity time", Name);

            return _lampGetInactivityTimeCmd.TimeInSeconds * 1000;
        }

        /// <summary>
        /// Always switches the lamp and never the shutter. It keeps the full on or off delay unless
        /// the measured times show part of it has already elapsed.
        /// </summary>
        protected override void CheckSwitchingParameters(long value, out long delay, out bool switchLamp, out bool switchShutter)
        {
            var openMeasuringBeam = value != 0;

            switchShutter = false;
            switchLamp = true;
            var powerSafeTimeMs = InactivityTimeoutInSeconds * 1000;

            delay = openMeasuringBeam ? LampSwitchOnDelay : LampSwitchOffDelay; // just a workaround. but lamp does not send a valid status and converting the response to bool is ugly

            // Both reads throw NotInitializedException or DataServiceException, so a failed read
            // aborts the switch.
            var lampOnTimeMs = GetLampOnTimeMs();
            var inactivityTimeMs = GetInactivityTimeMs();

            // ignore power safe if it will not get activated
            if (EnablePowersafe && (long) (powerSafeTimeMs - inactivityTimeMs) < delay + 500)
                return;

            // Example: with power saving enabled, 900000 ms timeout and 899800 ms of inactivity,
            // only 200 ms remain before auto-off. That is less than a 1000 ms delay plus 500, so
            // the full delay is kept.
            if (openMeasuringBeam)
            {
                if (lampOnTimeMs > 0)
                {
                    // A lamp that is already on only waits for the rest of its delay, e.g. delay
                    // 1000 and on for 400 gives 600, clamped at 0.
                    delay = System.Math.Max(0, delay - lampOnTimeMs);
                    return;
                }
            }
            else
            {
                if (lampOnTimeMs > 0)
                    return;

                // Subtracts the time the lamp has already been off beyond the timeout. For
                // example, timeout 900000, inactivity 900300 and delay 1000 give a delay of 700.
                var powerSafedMs = inactivityTimeMs < powerSafeTimeMs ? inactivityTimeMs : powerSafeTimeMs;
                delay = System.Math.Max(0, delay - (inactivityTimeMs - powerSafedMs));
            }
        }
        #endregion Methods
    }
}
