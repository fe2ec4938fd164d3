/*
 * Gives temperature channels a throttled read. OnReading calls the subclass's
 * GetTemperatureFromHardware only once the refresh time has passed, and otherwise returns the last
 * value. The value is also published as the Temperature status property, which raises a change
 * notification only when it differs.
 */
using System;
using CALREFEN.Common;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    public abstract class CenTemperatureChannelBase : NumericalInputChannelBase
    {
        DateTime _nextRefreshTime;
        double _temperature;
        int _minRefreshTimeInSeconds;

        protected CenTemperatureChannelBase()
        {
            // Starting at the current time makes the first read go to the hardware.
            _nextRefreshTime = CalrefenDateTime.UtcNow;


        }

        public override string GenericRootName => "Temperature";

        [Property("MinRefreshTimeInSeconds", "MinRefreshTimeInSeconds", "General", "MinRefreshTimeInSeconds_Description_Temperature", 10)]
        public int MinRefreshTimeInSeconds
        {
            get => _minRefreshTimeInSeconds;
            set
            {
                if (value == _minRefreshTimeInSeconds)
                    return;

                _minRefreshTimeInSeconds = value;
                // A changed interval takes effect at once, because the next read is forced to
                // refresh.
                _nextRefreshTime = CalrefenDateTime.UtcNow;
            }
        }

        public override NumericalMeasurementType MeasurementType => NumericalMeasurementType.Temperature;

        [StatusValueProperty("Temperature", StatusValueClass.Condition, StatusValueScope.Device, Unit = EngineeringUnitCode.CEL)]
        public double Temperature
        {
            get => _temperature;
            private set
            {
                if (value == _temperature)
                    return;

                _temperature = value;
                OnStatusValuePropertyChanged(_temperature, nameof(Temperature));
            }
        }

        protected override global::CALREFEN.Common.Data.NumericalChannelData OnReading()
        {
            var now = CalrefenDateTime.UtcNow;
            // With a 10-second interval, a read at t=0 queries the hardware and sets the next
            // refresh to t=10, and a read at t=4 returns the stored value. If the hardware read
            // throws, the refresh time is not advanced, so the next read tries again.
            if (now >= _nextRefreshTime)
            {
                Temperature = GetTemperatureFromHardware();
                _nextRefreshTime = now.AddSeconds(MinRefreshTimeInSeconds);
            }
            return new global::CALREFEN.Common.Data.NumericalChannelData(UniqueID, Name, MeasurementType, CalrefenDateTime.Now, _temperature);
        }

        protected abstract double GetTemperatureFromHardware();
    }
}
