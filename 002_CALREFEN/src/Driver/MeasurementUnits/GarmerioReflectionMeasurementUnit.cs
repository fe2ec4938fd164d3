/*
 * A measurement unit that accepts only reflection channels. During configuration it normalizes
 * spectrum source types before the base type check runs. After subcomponent init it rejects any
 * setup that has transmission channels or lacks reflection channels. It exposes reference
 * standard, compensation and external-reference certificate properties to the configuration
 * editor, with the reference standard and the transmission correction entries hidden. When scans
 * are rated, dark measurements without glass and absorption measurements with glass are marked
 * invalid.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Logging;
using CALREFEN.Composables;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Spectrometer;
using System;
using System.Linq;

namespace CALREFEN.Driver.MeasurementUnits
{
    [ComposableType(ComposableKind.MeasurementUnit, "Garmerio R", "PelbeVel R Unit",
         CompatibleNames = new[] { "Garmerio R", "PelbeVel R" })]
    public class GarmerioReflectionMeasurementUnit : GarmerioSpectralMeasurementUnitBase, IReflectionMeasurementUnit
    {
        [Property(nameof(ReferenceStandardType), "Reference Standard", "General", "ReferenceStandardType_Description", Data.ReferenceStandardType.Mirror,
            IsVisible = false)]
        public ReferenceStandardType ReferenceStandardType { get; set; }

        [Property(nameof(RfbCertificateData), "Rfb certificate", "Compensation", "RfbCertificate_Description", null,
                EditorType = EditorType.SpectralData, FileExtensions = new[] { "Spectral Files", "dat;csv" }, SortOrder = 12)]
        public override NamedByteData RfbCertificateData { get; set; }

        [Property(nameof(AdditionalCorrectionDataR), "Additional correction (R)", "Compensation", "AdditionalCorrection_DescriptionR", null,
            EditorType = EditorType.SpectralData, FileExtensions = new[] { "Spectral Files", "dat;csv" }, SortOrder = 13)]
        public override NamedByteData AdditionalCorrectionDataR { get; set; } // additional correction data

        [Property(nameof(AdditionalCorrectionDataT), "Additional correction (T)", "Compensation", "AdditionalCorrection_DescriptionT", null,
            EditorType = EditorType.SpectralData, FileExtensions = new[] { "Spectral Files", "dat;csv" }, SortOrder = 14, IsVisible = false)]
        public override NamedByteData AdditionalCorrectionDataT { get; set; } // additional correction data

        // Overridden only so the attribute can place it in the external reference category; get
        // and set pass straight through to the base value.
        [Property(nameof(IgnoresMinimumReferenceForNormalization), "Ignore minimum reference", "ExternalReferenceCategory",
            "ExtMinRef_Description", false, SortOrder = 312, MayAffectOtherProperties = true)]
        public override bool IgnoresMinimumReferenceForNormalization
        {
            get => base.IgnoresMinimumReferenceForNormalization;
            set => base.IgnoresMinimumReferenceForNormalization = value;
        }

        [Property(nameof(MinimumCertificateData), "Minimum certificate", "ExternalReferenceCategory", "MinimumCertificate_Description", null,
                EditorType = EditorType.SpectralData, FileExtensions = new[] { "Spectral Files", "dat;csv" }, SortOrder = 390)]
        public override NamedByteData MinimumCertificateData { get; set; }

        [Property(nameof(MaximumCertificateData), "Maximum certificate", "ExternalReferenceCategory", "MaximumCertificate_Description", null,
                EditorType = EditorType.SpectralData, FileExtensions = new[] { "Spectral Files", "dat;csv" }, SortOrder = 391)]
        public override NamedByteData MaximumCertificateData { get; set; }

        // Runs before the base check so the base sees the rewritten types. A source whose type is
        // the enum's zero value stops configuration with a localized error.
        // BidirectionalDbImprovement sources are switched to Reflection in place, which changes
        // the source object itself.
        protected override void CheckSpectrumSourceTypes()
        {
            foreach (ISpectrumSource ss in this.SpectrumSources)
            {
                if (ss.SpectralType == 0)
                {
                    throw new ComposableException(ss.UniqueID, string.Format("Spectral type '{0}' does not fit".Localize(), ss.SpectralType), ss.Name);
                }

                if (ss.SpectralType == SpectralMeasurementChannelType.BidirectionalDbImprovement)
                {
                    ss.SpectralType = SpectralMeasurementChannelType.Reflection;
                }
            }

            base.CheckSpectrumSourceTypes();
        }

        // The checks run only when base init reports success; a failed base result is passed back
        // without them. Example: one reflection source plus one transmission source throws on the
        // transmission count, and having no sources of either kind throws for the missing
        // reflection source.
        public override bool PostSubcomponentsInit()
        {
            bool result = base.PostSubcomponentsInit();
            if (result)
            {
                if (TransmissionChannels.Count > 0)
                {
                    throw new ComposableException(UniqueID, "Spectrum sources of spectral type 'Transmission' not allowed", Name);
                }

                if (ReflectionChannels.Count < 1)
                {
                    throw new ComposableException(UniqueID, "No spectrum sources of spectral type 'Reflection' configured", Name);
                }
            }

            return result;
        }

        // Only two behaviour/glass pairs are rejected: dark measurement with hasGlass false, and
        // absorption with hasGlass true. Each is traced before Invalid is returned. Every other
        // combination, such as absorption without glass or dark with glass, is Valid.
        protected override ScanValidity GetValidityForOperationBehavior(SpectralOperationBehavior spectralOperationBehavior, bool hasGlass)
        {
            if (spectralOperationBehavior == SpectralOperationBehavior.DarkMeasurementBehaviour && hasGlass == false)
            {
                Logger.Trace(Name, $"GetValidityForOperationBehavior returning {ScanValidity.Invalid} for {spectralOperationBehavior} and hasGlass=false...");
                return ScanValidity.Invalid;
            }

            if (spectralOperationBehavior == SpectralOperationBehavior.Absorption && hasGlass)
            {
                Logger.Trace(Name, $"GetValidityForOperationBehavior returning {ScanValidity.Invalid} for {spectralOperationBehavior} and hasGlass=true...");
                return ScanValidity.Invalid;
            }

            return ScanValidity.Valid;
        }
    }
}
