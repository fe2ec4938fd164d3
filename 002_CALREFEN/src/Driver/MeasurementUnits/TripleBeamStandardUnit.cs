using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer;
using System;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Spectrometer.Centaurus.UpdateService;
using CALREFEN.Extensions;

namespace CALREFEN.Driver.MeasurementUnits
{
    /// <summary>
    /// Measurement unit class for radiance, reflectance and
    /// transmittance measurements with simultaneous measurement of
    /// up to three spectra (bypass, reflection and transmission).
    /// </summary>
    [ComposableType(ComposableKind.MeasurementUnit, "Triple beam standard", "Generic RT")]
    public class TripleBeamStandardUnit : ReflectionMeasurementUnit
    {
        #region Persistent properties

        /// <summary>
        /// Additional correction data of type T (transmission).
        /// </summary>
        [Property("AdditionalCorrectionDataT", "Additional correction (T)", "Compensation", "AdditionalCorrection_DescriptionT", null, EditorType = EditorType.SimpleSpectrumWithFile, FileExtensions = new[] { "Spectral Files", "dat;csv" }, SortOrder = 14, IsVisible = true)]
        public override NamedByteData AdditionalCorrectionDataT { get; set; }

        #endregion

        #region measurement methods

        #region Init / Deinit

        /// <summary>
        /// Called after all sub components has been initialized.
        /// </summary>
        /// <returns>True on successful execution; otherwise False.</returns>
        public override bool PostSubcomponentsInit()
        {
            // Channel counts are only checked when the base init succeeded, so a base failure
            // returns false instead of throwing about missing channels.
            var ok = base.PostSubcomponentsInit();
            if (ok)
            {
                //We require at least one reflection channel, one transmission and one bypass spectrum
                if (BypassChannels.Count < 1)
                    throw new ComposableException(UniqueID, "No spectrum sources of spectral type 'Bypass' configured", Name);

                // Each of the three channel kinds must have at least one source; a single missing
                // kind stops initialization with a ComposableException naming the spectral type.
                if (TransmissionChannels.Count < 1)
                    throw new ComposableException(UniqueID, "No spectrum sources of spectral type 'Transmission' configured", Name);

                if (ReflectionChannels.Count < 1)
                    throw new ComposableException(UniqueID, "No spectrum sources of spectral type 'Reflection' configured", Name);
            }

            // Reaching this line means either the base failed or all three channel kinds are
            // present.
            return ok;
        }

        /// <summary>
        /// Checks currently activated hardware for possible automatic integration time changes.
        /// External reference and flash lamp hardware can't be combined for automatic
        /// integration time control.
        /// </summary>
        public override void PreSubcomponentsInit()
        {
            // Any flash lamp control anywhere below this unit, at any depth, rules out taking the
            // integration time from the external reference.
            if (this.FindChildComponentsOfTypeRecursive<ISpectralFlashLampControl>().Any() && DetermineIntegrationTimeOnExternalReference)
            {
                // Throwing here happens before the base pre-init runs, so no sub component is set
                // up for a configuration that cannot work.
                throw new LocalizableException(new LocalizableText("ERR_AUTO_INTEG_TIME_NOT_SUPPORTED_WITH_FLASH_LAMP"));
            }

            base.PreSubcomponentsInit();
        }
        #endregion

        #endregion

        #region implementation

        /// <inheritdoc />
        protected override void CheckSpectrumSourceTypes()
        {
            // Runs over every spectrum source and only rewrites sources still marked as usable for
            // all three roles.
            foreach (var spectrumSource in SpectrumSources)
            {
                if (spectrumSource.SpectralType == SpectralMeasurementChannelType.BypassOrReflectionOrTransmission)
                {
                    // A source open to bypass, reflection or transmission is fixed to Reflection
                    // here, so it only counts as a reflection channel in the later channel checks.
                    spectrumSource.SpectralType = SpectralMeasurementChannelType.Reflection;
                }
            }
        }
        #endregion
    }
}
