/*
 * Gives voltage channels a throttled read. OnReading calls GetVoltageFromHardware only when the
 * refresh time has passed and otherwise returns the last result. Unlike the temperature base, the
 * value is not published as a status property.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    public abstract class CenVoltageChannelBase : NumericalInputChannelBase
    {
        DateTime _nextRefreshTime;
        int _minRefreshTimeInSeconds;
        double _lastResult;

        protected CenVoltageChannelBase()
        {
            // This makes the first read go to the hardware.
            _nextRefreshTime = CalrefenDateTime.UtcNow;
        }

        [Property("MinRefreshTimeInSeconds", "MinRefreshTimeInSeconds", "General", "MinRefreshTimeInSeconds_Description_Temperature", 10)]
        public int MinRefreshTimeInSeconds
        {
            get => _minRefreshTimeInSeconds;
            set
            {
                if (value == _minRefreshTimeInSeconds)
                    return;

                _minRefreshTimeInSeconds = value;
                // Changing the interval forces the next read to query the hardware.
                _nextRefreshTime = CalrefenDateTime.UtcNow;
            }
        }

        public override NumericalMeasurementType MeasurementType => NumericalMeasurementType.Voltage;

        protected override NumericalChannelData OnReading()
        {
            var now = CalrefenDateTime.UtcNow;
            if (now >= _nextRefreshTime)
            {
                _lastResult = GetVoltageFromHardware();
                // The next refresh counts from the start of this read. If the hardware read
                // throws, neither the result nor the refresh time changes.
                _nextRefreshTime = now.AddSeconds(MinRefreshTimeInSeconds);
            }

            return new NumericalChannelData(UniqueID, Name, MeasurementType, CalrefenDateTime.Now, _lastResult);
        }

        protected abstract double GetVoltageFromHardware();
    }
}
