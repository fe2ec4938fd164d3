/*
 * Reads current, voltage or power from the system power command through the first linked frame of
 * type "Cen Combined LampMuxLed Frame". CustomMeasurementType picks the quantity, and
 * MeasurementType reports it, so the switch and the returned data both follow that setting. Unlike
 * the temperature and voltage channels, there is no refresh interval: every read sends the command
 * to the hardware.
 */
using System;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.AgriSens;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.NumericalInputChannel, "CenSystemPowerInputChannel")]
    public class CenSystemPowerInputChannel : NumericalInputChannelBase
    {
        readonly SystemPowerCmd _systemPowerCmd = new SystemPowerCmd { DeviceId = 1 };

        [ComposableLink(ComposableKind.SpectrometerFrame, "Cen Combined LampMuxLed Frame", 0, 1, 1)]
        public IComposableCollection<ICenFrame> Frames { get; set; }

        [Property("NumericalMeasurementType", "NumericalMeasurementType", "Hardware Settings", "NumericalMeasurementType_Description", NumericalMeasurementType.Current,
            EditorType = CALREFEN.Common.Constants.EditorType.Combobox,
            AvailableValues = new object[] { NumericalMeasurementType.Current, NumericalMeasurementType.Voltage, NumericalMeasurementType.Power })]
        public NumericalMeasurementType CustomMeasurementType { get; set; }

        public override string GenericRootName => "System Power";

        /// <summary>
        /// Returning the editable setting lets one channel class serve as a current, voltage or
        /// power channel.
        /// </summary>
        public override NumericalMeasurementType MeasurementType => CustomMeasurementType;

        protected override global::CALREFEN.Common.Data.NumericalChannelData OnReading()
        {
            _systemPowerCmd.MaxRetryCount = 3;
            if (!Frames.FirstOrDefault().ExecuteCmd(_systemPowerCmd))
            {
                throw new DataServiceException(UniqueID, "Error reading system power", Name);
            }

            double result;
            // All three quantities come from one command execution, so Power is computed from a
            // voltage and current taken together.
            switch (MeasurementType)
            {
                case NumericalMeasurementType.Current:
                    result = _systemPowerCmd.Current;
                    break;
                case NumericalMeasurementType.Voltage:
                    result = _systemPowerCmd.Voltage;
                    break;
                case NumericalMeasurementType.Power:
                    // The product is divided as a double, so the fraction is kept. For example,
                    // 12.5 × 400 = 5000, which gives 5; 12.5 × 79 = 987.5, which gives 0.9875.
                    result = (_systemPowerCmd.Voltage * _systemPowerCmd.Current) / 1000.0;
                    break;
                default:
                    // This is reached only for a MeasurementType outside the three listed cases,
                    // such as an enum value cast from an unlisted integer.
                    throw new ArgumentOutOfRangeException();
            }

            // The returned data carries the chosen measurement type together with the value.
            return new CALREFEN.Common.Data.NumericalChannelData(UniqueID, Name, MeasurementType, global::CALREFEN.Common.Utility.CalrefenDateTime.Now, result);
        }

    }
}
