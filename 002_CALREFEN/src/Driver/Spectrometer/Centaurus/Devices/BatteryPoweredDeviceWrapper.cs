/*
 * Reports whether a battery-powered device's battery state is critical by sending a battery state
 * command to a frame found lazily through delegates. The first call probes the frame with an 800
 * ms timeout and caches support. Later reads use a 2000 ms timeout, and every failure path answers
 * false, meaning not critical.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Handheld;

namespace CALREFEN.Driver.Spectrometer.Centaurus.Devices
{
    public class BatteryPoweredDeviceWrapper : IBatteryPoweredDevice
    {
        private ICenFrame _batteryFrame;
        private bool? _batterySupported;

        private readonly BatteryStateCmd _batteryCommand = new BatteryStateCmd
        {
            MaxRetryCount = 3
        };

        private readonly Func<ICenFrame> _getFrameFunc;
        private readonly Func<bool> _canGetFrameFunc;

        public BatteryPoweredDeviceWrapper(Func<ICenFrame> getFrameFunc, Func<bool> canGetFrameFunc)
        {
            _getFrameFunc = getFrameFunc ?? (() => null);
            _canGetFrameFunc = canGetFrameFunc ?? (() => true);
        }

        public bool GetIsBatteryStateCritical()
        {
            if (!IsBatteryFrameAvailable())
            {
                return false;
            }

            if (!_batteryFrame.IsInitialized)
            {
                return false;
            }

            // TimeoutMs is set before every read because the shared command object may last have
            // been run by the probe with 800 ms.
            _batteryCommand.TimeoutMs = 2000;

            if (!_batteryFrame.ExecuteCmd(_batteryCommand))
            {
                return false;
            }

            // The command's InUse field is what this method reports as critical.
            return _batteryCommand.InUse;
        }

        /// <summary>
        /// Caches false for a null frame or a failed probe and caches true after a successful
        /// probe. While lookup is not allowed or the frame is uninitialized, nothing is cached and
        /// the next call tries again.
        /// </summary>
        private bool IsBatteryFrameAvailable()
        {
            if (_batterySupported.HasValue)
            {
                return _batterySupported.Value;
            }

            if (_batteryFrame == null)
            {
                if (_canGetFrameFunc())
                {
                    _batteryFrame = _getFrameFunc();
                }
                else
                {
                    return false;
                }
            }

            if (_batteryFrame == null)
            {
                _batterySupported = false;
                return _batterySupported.Value;
            }

            if (!_batteryFrame.IsInitialized)
            {
                return false;
            }

            _batteryCommand.TimeoutMs = 800;

            if (!_batteryFrame.ExecuteCmd(_batteryCommand))
            {
                _batterySupported = false;
                return _batterySupported.Value;
            }

            _batterySupported = true;
            return true;
        }
    }
}
