/*
 * Drives a status light to show battery level and charging state. The colour comes from the level,
 * and the light blinks at 2 Hz while charging and stays steady otherwise. The frame is found
 * lazily and probed once, with support cached as in the other wrappers. The device id given to the
 * constructor is stored on the single command object used for both the probe and the updates.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    public class BatteryStatusLedWrapper : IBatteryStatusLed
    {
        private ICenFrame _statusLedFrame;
        private bool? _statusLedSupported;

        private readonly StatusLightCmd _statusLightCommand = new StatusLightCmd
        {
            MaxRetryCount = 3
        };

        private readonly Func<ICenFrame> _getFrameFunc;
        private readonly Func<bool> _canGetFrameFunc;

        public BatteryStatusLedWrapper(byte deviceId, Func<ICenFrame> getFrameFunc, Func<bool> canGetFrameFunc)
        {
            _statusLightCommand.DeviceId = deviceId;
            _getFrameFunc = getFrameFunc ?? (() => null);
            _canGetFrameFunc = canGetFrameFunc ?? (() => true);
        }

        public void SetBatteryState(double batteryLevel, bool isBatteryCharging)
        {
            if (!IsBatteryFrameAvailable())
            {
                return;
            }

            if (!_statusLedFrame.IsInitialized)
            {
                return;
            }

            // The probe always runs before Mode and Color are first assigned here, so it sends the
            // command's initial values.
            _statusLightCommand.Mode = isBatteryCharging ? StatusLightCmd.StatusLightMode.Blink2Hz : StatusLightCmd.StatusLightMode.On;
            _statusLightCommand.Color = DetermineLedColor(batteryLevel);

            // The result of ExecuteCmd is not checked here, and the cached support flag stays as
            // it was.
            _statusLedFrame.ExecuteCmd(_statusLightCommand);
        }

        /// <summary>
        /// Thresholds are strict: above 20 is green, above 10 up to 20 is yellow, otherwise red.
        /// For example, 20 gives yellow, 10.5 gives yellow and 10 gives red. NaN fails both
        /// comparisons and gives red.
        /// </summary>
        private StatusLightCmd.StatusLightColor DetermineLedColor(double batteryLevel)
        {
            if (batteryLevel > 20)
            {
                return StatusLightCmd.StatusLightColor.Green;
            }

            if (batteryLevel > 10)
            {
                return StatusLightCmd.StatusLightColor.Yellow;
            }

            return StatusLightCmd.StatusLightColor.Red;
        }

        /// <summary>
        /// Caches false for a null frame or a failed probe and caches true after a successful one.
        /// Nothing is cached while lookup is not allowed or the frame is uninitialized.
        /// </summary>
        private bool IsBatteryFrameAvailable()
        {
            if (_statusLedSupported.HasValue)
            {
                return _statusLedSupported.Value;
            }

            if (_statusLedFrame == null)
            {
                if (_canGetFrameFunc())
                {
                    _statusLedFrame = _getFrameFunc();
                }
                else
                {
                    return false;
                }
            }

            if (_statusLedFrame == null)
            {
                _statusLedSupported = false;
                return _statusLedSupported.Value;
            }

            if (!_statusLedFrame.IsInitialized)
            {
                return false;
            }

            if (!_statusLedFrame.ExecuteCmd(_statusLightCommand))
            {
                _statusLedSupported = false;
                return _statusLedSupported.Value;
            }

            _statusLedSupported = true;
            return true;
        }
    }
}
