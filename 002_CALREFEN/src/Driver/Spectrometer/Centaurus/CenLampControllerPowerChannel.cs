/*
 * Reports lamp-controller power for lamp 1 or 2. It queries the actual voltage and current through
 * the first linked frame, multiplies them and divides by 1000. The result is cached, and the
 * hardware is queried again only after MinRefreshTimeInSeconds has passed since the last
 * successful query. Between queries the cached value is returned with a fresh timestamp, so the
 * timestamp marks the call rather than the measurement.
 */
using System;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.NumericalInputChannel, "CenLampControllerPowerChannel")]
    public class CenLampControllerPowerChannel : NumericalInputChannelBase
    {
        public CenLampControllerPowerChannel()
        {
            // Starting at the current time makes the very first OnReading query the hardware
            // instead of returning the zero initial cache.
            _nextRefreshTime = CalrefenDateTime.UtcNow;
        }

        public override string GenericRootName => "Lamp Controller Power";

        public ICenFrame Frame => Frames?.FirstOrDefault();

        [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "Cen Lamp Frame", "Cen Combined LampMuxLed Frame", "Cen Clh711 Frame" })]
        public IComposableCollection<ICenFrame> Frames { get; set; }

        [Property("index", nameof(Index), "Hardware Reference", "Index of lamp",
            1U, AvailableValues = new object [] { 1U, 2U }, EditorType = CALREFEN.Common.Constants.EditorType.Combo)]
        public virtual uint Index { get; set; }

        [Property("MinRefreshTimeInSeconds", nameof(MinRefreshTimeInSeconds), "General",
            "MinRefreshTimeInSeconds_Description_Temperature", 10)]
        public int MinRefreshTimeInSeconds
        {
            get => _minRefreshTimeInSeconds;
            set
            {
                if (value == _minRefreshTimeInSeconds)
                {
                    return;
                }

                _minRefreshTimeInSeconds = value;
                // A changed interval takes effect at once, because the next read queries the
                // hardware rather than waiting out the old interval.
                _nextRefreshTime = CalrefenDateTime.UtcNow;
            }
        }

        public override CALREFEN.Driver.Constants.NumericalMeasurementType MeasurementType => CALREFEN.Driver.Constants.NumericalMeasurementType.Power;

        protected override NumericalChannelData OnReading()
        {
            var now = CalrefenDateTime.UtcNow;

            if (now >= _nextRefreshTime)
            {
                // Index is passed as the device id on every query, so a changed Index applies at
                // the next refresh.
                _voltageCmd.DeviceId = (byte)Index;
                _voltageCmd.MaxRetryCount = 3;
                if (!Frames.FirstOrDefault().ExecuteCmd(_voltageCmd))
                {
                    // On failure neither the cache nor the next refresh time changes, so the
                    // following read tries the hardware again.
                    throw new DataServiceException(UniqueID, $"error reading voltage", Name);
                }

                // For example, Voltage 12 and Current 500 give 12 * 500 / 1000 = 6.
                _lastResult = _voltageCmd.Voltage * _voltageCmd.Current / 1000.0;
                _nextRefreshTime = now.AddSeconds(MinRefreshTimeInSeconds);
            }

            return new NumericalChannelData(UniqueID, Name, MeasurementType, CalrefenDateTime.Now, _lastResult);
        }

        private DateTime _nextRefreshTime;
        private double _lastResult;
        private int _minRefreshTimeInSeconds;

        private readonly SolvoTia.Commands.LampControl.LampGetActualCmd _voltageCmd = new SolvoTia.Commands.LampControl.LampGetActualCmd { DeviceId = 0x01 };
    }
}
