/*
 * Defines a generic reflection measurement unit and a plain record of resistance and conductivity
 * range settings. The unit re-exposes several correction and certificate inputs of its base as
 * editable properties, each with its own display name, category and sort order.
 * CheckSpectrumSourceTypes forbids Transmission sources and turns TransmissionReflectance sources
 * into Reflection. PostSubcomponentsInit then requires at least one reflection channel unless
 * _ignoreR is set. NagyResistanceRange only stores the eight values given to its constructor and
 * exposes them read-only.
 */
using System.Linq;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Spectrometer;

namespace CALREFEN.Driver.MeasurementUnits
{
    /// <summary>
    /// The certificate and correction overrides are auto-implemented. Each keeps its value in its
    /// own backing field, so no getter or setter logic of the base property runs for it. Only
    /// IgnoresMinimumReferenceForNormalization forwards to the base. AdditionalCorrectionDataT is
    /// marked IsVisible = false, while the R variant is not.
    /// </summary>
    [ComposableType(ComposableKind.MeasurementUnit, "Reflection", "Generic Reflection")]
    public class ReflectionMeasurementUnit : SpectralMeasurementUnitBase, IReflectionMeasurementUnit
    {
        #region RfbCertificateData (Property override)

        /// <summary>
        /// Overrides <see cref="SpectralMeasurementUnitBase.RfbCertificateData"/>
        /// </summary>
        [Property(nameof(SpectralMeasurementUnitBase.RfbCertificateData), "Rfb certificate", "Compensation",
            "RfbCertificate_Description",
            EditorType = EditorType.FileNamedByteData,
            FileExtensions = new[] { "Spectral Files", "dat;csv" },
            SortOrder = 12)]
        public override NamedByteData RfbCertificateData { get; set; }

        #endregion

        #region AdditionalCorrectionDataR (Property override)

        /// <summary>
        /// Overrides <see cref="SpectralMeasurementUnitBase.AdditionalCorrectionDataR"/>
        /// </summary>
        [Property(nameof(SpectralMeasurementUnitBase.AdditionalCorrectionDataR), "Additional correction (R)",
            "Compensation", "AdditionalCorrection_DescriptionR",
            EditorType = EditorType.FileNamedByteData,
            FileExtensions = new[] { "Spectral Files", "dat;csv" },
            SortOrder = 13)]
        public override NamedByteData AdditionalCorrectionDataR { get; set; }

        #endregion

        #region AdditionalCorrectionDataT (Property override)

        /// <summary>
        /// Overrides <see cref="SpectralMeasurementUnitBase.AdditionalCorrectionDataT"/>
        /// </summary>
        [Property(nameof(SpectralMeasurementUnitBase.AdditionalCorrectionDataT), "Additional correction (T)",
            "Compensation", "AdditionalCorrection_DescriptionT",
            EditorType = EditorType.FileNamedByteData,
            FileExtensions = new[] { "Spectral Files", "dat;csv" },
            SortOrder = 14, IsVisible = false)]
        public override NamedByteData AdditionalCorrectionDataT { get; set; }

        #endregion

        #region IgnoresMinimumReferenceForNormalization (Property override)

        /// <summary>
        /// Overrides <see cref="SpectralMeasurementUnitBase.IgnoresMinimumReferenceForNormalization"/>.
        /// </summary>
        [Property(nameof(SpectralMeasurementUnitBase.IgnoresMinimumReferenceForNormalization), "Ignore minimum reference", "ExternalReferenceCategory", "ExtMinRef_Description", false, SortOrder = 312, MayAffectOtherProperties = true)]
        public override bool IgnoresMinimumReferenceForNormalization
        {
            // Forwarding both accessors keeps whatever the base property does on read and write.
            // The override adds only the Property attribute, which includes
            // MayAffectOtherProperties = true.
            get => base.IgnoresMinimumReferenceForNormalization;
            set => base.IgnoresMinimumReferenceForNormalization = value;
        }

        #endregion

        #region MinimumCertificateData (Property override)

        /// <summary>
        /// Overrides <see cref="SpectralMeasurementUnitBase.MinimumCertificateData"/>
        /// </summary>
        [Property(nameof(SpectralMeasurementUnitBase.MinimumCertificateData), "Minimum certificate",
            "ExternalReferenceCategory", "MinimumCertificate_Description",
            EditorType = EditorType.FileNamedByteData,
            FileExtensions = new[] { "Spectral Files", "dat;csv" },
            SortOrder = 390)]
        public override NamedByteData MinimumCertificateData { get; set; }

        #endregion

        #region MaximumCertificateData (Property override)

        /// <summary>
        /// Overrides <see cref="SpectralMeasurementUnitBase.MaximumCertificateData"/>
        /// </summary>
        [Property(nameof(SpectralMeasurementUnitBase.MaximumCertificateData), "Maximum certificate",
            "ExternalReferenceCategory", "MaximumCertificate_Description",
            EditorType = EditorType.FileNamedByteData,
            FileExtensions = new[] { "Spectral Files", "dat;csv" },
            SortOrder = 391)]
        public override NamedByteData MaximumCertificateData { get; set; }

        #endregion

        #region SpectralMeasurementUnitBase overrides

        /// <summary>
        /// Overrides <see cref="SpectralMeasurementUnitBase.CheckSpectrumSourceTypes"/>
        /// </summary>
        protected override void CheckSpectrumSourceTypes()
        {
            // All sources are checked in one pass, and the first Transmission source ends it with
            // an exception. Sources after it are neither checked nor converted, while sources
            // before it may already have been converted.
            foreach (ISpectrumSource spectrumSource in SpectrumSources)
            {
                if (spectrumSource.SpectralType == SpectralMeasurementChannelType.Transmission)
                {
                    // Unlike the type check in the transmission unit, this error is reported with
                    // the unit's own UniqueID and Name rather than with the source's.
                    throw new ComposableException(UniqueID,
                        "Spectrum sources of spectral type 'Transmission' not allowed",
                        Name);
                }

                if (spectrumSource.SpectralType == SpectralMeasurementChannelType.TransmissionReflectance)
                {
                    // The type is rewritten in place, so later code that reads SpectralType sees
                    // Reflection. No base CheckSpectrumSourceTypes call follows this loop, so only
                    // the two rules here apply.
                    spectrumSource.SpectralType = SpectralMeasurementChannelType.Reflection;
                }
            }
        }

        #endregion

        #region Composable base overrides / ISettable

        /// <summary>
        /// Overrides <see cref="SpectralMeasurementUnitBase.PostSubcomponentsInit"/>
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            // The base result is computed before any check here. A false result is returned as it
            // is, without looking at channels.
            bool result = base.PostSubcomponentsInit();

            // Validate that there are reflection spectrum sources
            if (result && (this.ReflectionChannels.Count < 1) && (!_ignoreR))
            {
                // Thrown only when base init succeeded, no reflection channel exists and _ignoreR
                // is false. With _ignoreR true, a unit with zero reflection channels passes.
                throw new ComposableException(this.UniqueID,
                    "No spectrum sources of spectral type 'Reflection' configured", this.Name);
            }

            return result;
        }

        #endregion
    }

    /// <summary>
    /// All setters are private and only the constructor assigns them, so a range's values cannot
    /// change after it is created.
    /// </summary>
    public class NagyResistanceRange
    {
        #region Properties

        /// <summary>
        /// Instrument requirement for range validity
        /// </summary>
        public double MeasurementRange { get; private set; }
        
        /// <summary>
        /// Resistance result unit (e.g. MOhm)
        /// </summary>
        public ResistanceResultUnit OhmResistanceResultUnit { get; private set; }
        
        /// <summary>
        /// Range for resistance calculation
        /// </summary>
        public double OhmRangeStart { get; private set; }
        
        /// <summary>
        /// Range for resistance calculation
        /// </summary>
        public double OhmRangeEnd { get; private set; }
        /// <summary>
        /// Range for resistance calculation
        /// </summary>
        public double OhmLimit { get; private set; }

        /// <summary>
        /// If <see cref="OhmLimit"/> is exceeded this overflow value is used instead of a calculated resistance value
        /// </summary>
        public double OhmOverflow { get; private set; }

        /// <summary>
        /// Range for conductivity calculation
        /// </summary>
        public double SiemensRangeStart { get; private set; }

        /// <summary>
        /// Conductivity result unit (e.g. uS)
        /// </summary>
        public ResistanceResultUnit SiemensResistanceResultUnit { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Standard constructor
        /// </summary>
        public NagyResistanceRange(double measurementRange, ResistanceResultUnit ohmResistanceResultUnit, double ohmRangeStart, double ohmRangeEnd, double ohmLimit, double ohmOverflow, double siemensRangeStart, ResistanceResultUnit siemensResistanceResultUnit)
        {
            // Values are stored without validation or unit conversion. For example, ohmRangeStart
            // 10 with ohmRangeEnd 5, or a negative ohmLimit, is kept exactly as passed.
            MeasurementRange = measurementRange;
            OhmResistanceResultUnit = ohmResistanceResultUnit;
            OhmRangeStart = ohmRangeStart;
            OhmRangeEnd = ohmRangeEnd;
            OhmLimit = ohmLimit;
            // OhmOverflow is stored independently of OhmLimit, and nothing here relates the two
            // values.
            OhmOverflow = ohmOverflow;
            SiemensRangeStart = siemensRangeStart;
            SiemensResistanceResultUnit = siemensResistanceResultUnit;
        }

        #endregion
    }
}
