/*
 * Configures a spectral measurement unit that accepts only transmission-type spectrum sources.
 * CheckSpectrumSourceTypes rejects Reflection sources and turns TransmissionReflectance ones into
 * Transmission before the base check runs. The two init overrides then refuse a swiveling white
 * reference, and require at least one transmission channel and no reflection channels.
 * GetValidityForOperationBehavior rules out calibration on glass when no glass is present, and
 * black-reference calibration when glass is present.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MeasurementUnits
{
    [ComposableType(ComposableKind.MeasurementUnit, "Garmerio T", "PelbeVel T Unit",
        CompatibleNames = new[] { "Garmerio T", "PelbeVel T" })]
    public class GarmerioTransmissionMeasurementUnit : GarmerioSpectralMeasurementUnitBase
    {
        /// <summary>
        /// Overrides <see cref="SpectralMeasurementUnitBase.CheckSpectrumSourceTypes"/>
        /// </summary>
        protected override void CheckSpectrumSourceTypes()
        {
            foreach (ISpectrumSource spectrumSource in SpectrumSources)
            {
                // A Reflection source is rejected at once, and the exception carries that source's
                // UniqueID and Name, so the offending source is reported rather than the unit.
                if ((spectrumSource.SpectralType == SpectralMeasurementChannelType.Reflection))
                {
                    throw new ComposableException(spectrumSource.UniqueID,
                        string.Format("Spectral type '{0}' does not fit".Localize(), spectrumSource.SpectralType), spectrumSource.Name);
                }
                
                if (spectrumSource.SpectralType == SpectralMeasurementChannelType.TransmissionReflectance)
                {
                    // The source's type is rewritten in place, so code that reads SpectralType
                    // afterwards, including the base check below, sees Transmission instead of
                    // TransmissionReflectance.
                    spectrumSource.SpectralType = SpectralMeasurementChannelType.Transmission;
                }
            }

            // The base check runs only after the loop has finished. It therefore sees the
            // converted types and never meets a Reflection source, because any such source has
            // already thrown.
            base.CheckSpectrumSourceTypes();
        }

        #region Composable base overrides / ISettable

        /// <summary>
        /// Overrides <see cref="SpectralMeasurementUnitBase.PreSubcomponentsInit"/>
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            // Base initialisation runs first, and HasSwivelingWhiteReference is tested only after
            // it returns; a unit that has one fails here with an exception.
            base.PreSubcomponentsInit();

            // Validate swiveling white reference functionality (not possible for transmission heads)
            if (this.HasSwivelingWhiteReference)
            {
                throw new ComposableException(this.UniqueID,
                    "Swiveling white reference not supported for transmission unit", this.Name);
            }
        }

        /// <summary>
        /// Overrides <see cref="SpectralMeasurementUnitBase.PostSubcomponentsInit"/>
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            bool result = base.PostSubcomponentsInit();

            if (result)
            {
                // The channel checks run only when base init reported success. A false result is
                // passed back unchanged, without these checks.
                if (this.TransmissionChannels.Count < 1)
                {
                    throw new ComposableException(this.UniqueID,
                        "No spectrum sources of spectral type 'Transmission' configured", this.Name);
                }

                // Any reflection channel is fatal, even alongside valid transmission channels. For
                // example, one transmission channel plus one reflection channel still throws.
                if (this.ReflectionChannels.Count > 0)
                {
                    throw new ComposableException(this.UniqueID,
                        "Spectrum sources of spectral type 'Reflection' not allowed", this.Name);
                }
            }

            return result;
        }

        #endregion

        #region SpectralMeasurementUnitBase overrides

        /// <summary>
        /// Overrides <see cref="SpectralMeasurementUnitBase.GetValidityForOperationBehavior"/>.
        /// </summary>
        protected override ScanValidity GetValidityForOperationBehavior(SpectralOperationBehavior spectralOperationBehavior, bool hasGlass)
        {
            // Example: hasGlass=false with CalibrationOnGlass writes a trace entry and returns
            // Invalid, while hasGlass=false with CalibrationOnBlackReference falls through to
            // Valid.
            if ((!hasGlass) && (spectralOperationBehavior == SpectralOperationBehavior.CalibrationOnGlass))
            {
                Logger.Trace(this.Name,
                    $"GetValidityForOperationBehavior returning {ScanValidity.Invalid} for {spectralOperationBehavior} and hasGlass=false...");
                return ScanValidity.Invalid;
            }

            if ((hasGlass) && (spectralOperationBehavior == SpectralOperationBehavior.CalibrationOnBlackReference))
            {
                Logger.Trace(this.Name,
                    $"GetValidityForOperationBehavior returning {ScanValidity.Invalid} for {spectralOperationBehavior} and hasGlass=true...");
                return ScanValidity.Invalid;
            }
            
            // Every other combination is Valid, including all behaviors other than these two
            // calibration ones, whatever the value of hasGlass.
            return ScanValidity.Valid;
        }

        #endregion
    }
}
