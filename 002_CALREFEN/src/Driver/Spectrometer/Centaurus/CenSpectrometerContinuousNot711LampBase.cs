/*
 * Adds a configurable lamp type to the Centaurus continuous lamp and uses it to report the lamp's
 * wavelength range.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    public abstract class CenSpectrometerContinuousNot711LampBase : CenSpectrometerContinuousLampBase
    {
        [Property("LampHwType", "Lamp Type", "Hardware Reference", "LampType_Description",
            SpectralContinuousLampBase.LampTypeContinousCen.Unspecified, IsVisible = true)]
        public virtual SpectralContinuousLampBase.LampTypeContinousCen Type { get; set; }

        /// <summary>
        /// Converts by the enum's underlying value, so both enums must share numbering.
        /// </summary>
        public override AutoWaveRangeDetection.LampType LampType => (AutoWaveRangeDetection.LampType)Type;

        public override bool AutoRangeDetect(int rangeIndex, out double minWave, out double maxWave,
            bool cooledNir)
        {
            // An unspecified lamp type has no known range, so it reports 0 to 0 and false.
            if (Type == SpectralContinuousLampBase.LampTypeContinousCen.Unspecified)
            {
                minWave = 0;
                maxWave = 0;
                return false;
            }

            // The lamp type is passed by its numeric value alongside the range index and the
            // cooled-NIR flag.
            AutoWaveRangeDetection.GetLampRange(rangeIndex, (int)Type, out minWave, out maxWave, cooledNir);
            return true;
        }
    }
}
