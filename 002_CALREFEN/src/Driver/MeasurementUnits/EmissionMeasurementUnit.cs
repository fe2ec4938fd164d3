/*
 * Defines a spectral measurement unit for emission measurements. It accepts only emission spectrum
 * sources and must have a loaded emission certificate. Source types are checked by an override of
 * the base class hook. After subcomponents are initialized, the unit checks that at least one
 * emission channel exists, that certificate bytes are present, and that the reference standard
 * built from them has an emission type.
 */
using CALREFEN.Babel;
using CALREFEN.Composables;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver.Spectrometer;
namespace CALREFEN.Driver.MeasurementUnits
{
    [ComposableType(ComposableKind.MeasurementUnit, "Emission", "Generic Emission")]
    public class EmissionMeasurementUnit : SpectralMeasurementUnitBase
    {
        #region Certificates Properties

        /// <summary>
        /// The certificate is edited as loadable byte data taken from a ".dat" file. Initialization
        /// fails if no bytes were loaded.
        /// </summary>
        [Property(
            "MaximumCertificateData",
            "Emission certificate",
            "ExternalReferenceCategory",
            "EmissionCertificate_Description",
            null,
            EditorType = EditorType.LoadableByteData,
            FileExtensions = new[] { "Spectral Files", "dat" },
            SortOrder = 391)]
        public override NamedByteData MaximumCertificateData { get; set; }
        #endregion

        /// <summary>
        /// Throws on the first source whose spectral type is not Emission, so a single non-emission
        /// source rejects the whole configuration.
        /// </summary>
        protected override void CheckSpectrumSourceTypes()
        {
            foreach (var source in SpectrumSources)
            {
                if (source.SpectralType != SpectralMeasurementChannelType.Emission)
                    throw new ComposableException(UniqueID, "EmissionSpectrumSourcesOnly".Localize(), Name);
            }
        }

        #region Initialization

        public override bool PostSubcomponentsInit()
        {
            // The base initialization runs first. If it reports false, that false is passed on and
            // none of the emission checks run.
            var result = base.PostSubcomponentsInit();
            if (!result)
                return false;

            if (EmissionChannels.Count < 1)
                throw new ComposableException(UniqueID, "MissingEmissionSpectrumSource".Localize(), Name);

            if (!NamedByteData.HasData(MaximumCertificateData))
                throw new ComposableException(UniqueID, "MissingEmissionCertificate".Localize(), Name);

            // Checks the type of the reference standard, not the raw bytes, so a certificate that
            // loads but is not an emission type is rejected here.
            if (!ReflectionMaximumReferenceStandard.Type.IsEmissionType())
                throw new ComposableException(UniqueID, string.Format("InvalidEmissionCertificate{0}".Localize(), ReflectionMaximumReferenceStandard.Type), Name);

            return true;
        }
        #endregion
    }
}
