using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Serialization;
using CALREFEN.Driver;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Class SpectralReferenceMeasurementResultModuleData.
    /// </summary>
    [Serializable]
    [DataContract(Name = "SpectralReferenceMeasurementResultModuleData")]
    public class SpectralReferenceMeasurementResultModuleData
    {
        /// <summary>
        /// Gets or sets the type of the source.
        /// </summary>
        /// <value>The type of the source.</value>
        [DataMember(Name = "SourceType")]
        public SpectralMeasurementChannelType SourceType { get; set; }

        /// <summary>
        /// Gets or sets the ADC minimum.
        /// </summary>
        /// <value>The ADC minimum.</value>
        [DataMember(Name = "AdcMin")]
        public double AdcMin { get; set; }

        /// <summary>
        /// Gets or sets the ADC maximum.
        /// </summary>
        /// <value>The ADC maximum.</value>
        [DataMember(Name = "AdcMax")]
        public double AdcMax { get; set; }

        /// <summary>
        /// Gets or sets the wavelength array.
        /// </summary>
        /// <value>The wavelength array.</value>
        [DataMember(Name = "WavelengthArray")]
        public double[] WavelengthArray { get; set; }

        /// <summary>
        /// Gets or sets the revision pixel line.
        /// </summary>
        /// <value>The revision pixel line.</value>
        [DataMember(Name = "RevisionPixelLines")]
        public string[] RevisionPixelLines { get; set; }

        /// <summary>
        /// Gets or sets the lines3 s.
        /// </summary>
        /// <value>The lines3 s.</value>
        [DataMember(Name = "Lines3S")]
        public string[] Lines3S { get; set; }

        /// <summary>
        /// Gets or sets the diffuse stray light lines.
        /// </summary>
        /// <value>The diffuse stray light lines.</value>
        [DataMember(Name = "DiffuseStraylightLines")]
        public string[] DiffuseStraylightLines { get; set; }

        /// <summary>
        /// Gets or sets the temperature line.
        /// </summary>
        /// <value>The temperature line.</value>
        [DataMember(Name = "TemperatureLine")]
        public string TemperatureLine { get; set; }

        /// <summary>
        /// Gets or sets the non linearity and3s data.
        /// </summary>
        /// <value>The non linearity and3s data.</value>
        [DataMember(Name = "NonLinearityAnd3SData")]
        public double[][] NonLinearityAnd3SData { get; set; }

        /// <summary>
        /// Gets or sets the directed straylight data.
        /// </summary>
        /// <value>The directed straylight data.</value>
        [DataMember(Name = "DirectedStrayLightData")]
        public double[][] DirectedStrayLightData { get; set; }

        /// <summary>
        /// Gets or sets the spec sens data unit.
        /// </summary>
        /// <value>The spec sens data unit.</value>
        [DataMember(Name = "SpecSensDataUnit")]
        public string SpecSensDataUnit { get; set; }

        /// <summary>
        /// Gets or sets the spec sens data.
        /// </summary>
        /// <value>The spec sens data.</value>
        [DataMember(Name = "SpecSensData")]
        public double[] SpecSensData { get; set; }
    }

    /// <summary>
    ///     Class SpectralReferenceMeasurementResult.
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(EnergyTrend))]
    [KnownType(typeof(SpectrumSourceCompensationData))]
    [ReflectionKnownType]
    public class SpectralReferenceMeasurementResult : ReferenceMeasurementResultBase
    {
        /// <summary>
        /// Version stamped on new instances through the Version property initializer; raise it when
        /// the stored layout of this result changes so readers can tell old data from new.
        /// </summary>
        public const int CurrentVersion = 2;

        /// <summary>
        /// Public field rather than property, but still a data member, so it is saved and restored
        /// with the rest of the result. Filled by CopyCertificateDataFrom with one entry per
        /// spectrum source, in source order.
        /// </summary>
        [DataMember(Name = "ModuleData")]
        public SpectralReferenceMeasurementResultModuleData[] ModuleData;

        /// <summary>
        ///     Gets or sets the results.
        /// </summary>
        /// <value>The results.</value>
        [DataMember(Name = "Results")]
        public ResultCollection Results { get; set; }

        /// <summary>
        ///     Gets or sets the energy trends.
        /// </summary>
        /// <value>The energy trends.</value>
        [DataMember(Name = "EnergyTrends")]
        public List<EnergyTrend> EnergyTrends { get; set; }

        /// <summary>
        /// Gets or sets the raw data.
        /// </summary>
        /// <value>The spectrum data.</value>
        [DataMember(Name = "RawData")]
        public List<SpectrumSourceCompensationData> RawData { get; set; }

        /// <summary>
        /// Gets or sets the name of the profile.
        /// </summary>
        /// <value>The name of the profile.</value>
        [DataMember(Name = "ProfileName")]
        public string ProfileName { get; set; }

        /// <summary>
        ///     Gets or sets the detailed error.
        /// </summary>
        /// <value>The detailed error.</value>
        [DataMember(Name = "DetailedError")]
        public string DetailedError { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [normalization possible].
        /// </summary>
        /// <value><c>true</c> if [normalization possible]; otherwise, <c>false</c>.</value>
        [DataMember(Name = "NormalizationPossible")]
        public bool? NormalizationPossible { get; set; }

        /// <summary>
        ///     Gets or sets the flags.
        /// </summary>
        /// <value>The sample flags.</value>
        [DataMember(Name = "UnsafeFlags")]
        public KeyedSpectralStatusFlagCollection UnsafeFlags { get; set; }

        /// <summary>
        ///     Gets or sets the invalid flags.
        /// </summary>
        /// <value>The invalid flags.</value>
        [DataMember(Name = "InvalidFlags")]
        public KeyedSpectralStatusFlagCollection InvalidFlags { get; set; }

        /// <summary>
        ///     Gets or sets the minimum reference standard.
        /// </summary>
        /// <value>The minimum certificate.</value>
        [DataMember(Name = "MinimumCertificate")]
        public Spectrum MinimumCertificate { get; set; }

        /// <summary>
        ///     Gets or sets the maximum reference standard.
        /// </summary>
        /// <value>The maximum certificate.</value>
        [DataMember(Name = "MaximumCertificate")]
        public Spectrum MaximumCertificate { get; set; }

        /// <summary>
        ///     Gets or sets the rfb certificate.
        /// </summary>
        /// <value>The rfb certificate.</value>
        [DataMember(Name = "RfbCertificate")]
        public Spectrum RfbCertificate { get; set; }

        /// <summary>
        /// Gets or sets the additional correction r.
        /// </summary>
        /// <value>The addition correction r.</value>
        [DataMember(Name = "AdditionalCorrectionR")]
        public Spectrum AdditionalCorrectionR { get; set; }

        /// <summary>
        /// Gets or sets the additional correction t.
        /// </summary>
        /// <value>The addition correction t.</value>
        [DataMember(Name = "AdditionalCorrectionT")]
        public Spectrum AdditionalCorrectionT { get; set; }

        /// <summary>
        ///     Gets or sets the status flags.
        /// </summary>
        /// <value>The status flags.</value>
        [DataMember(Name = "StatusFlags")]
        public ReferenceStatusFlags StatusFlags { get; set; }

        /// <summary>
        /// Gets or sets the sample measurement measuring time ms.
        /// </summary>
        /// <value>The sample measurement measuring time ms.</value>
        [DataMember(Name = "SampleMeasurementMeasuringTimeMs")]
        public double SampleMeasurementMeasuringTimeMs { get; set; }

        /// <summary>
        /// Gets or sets the sample measurement integration time factors.
        /// </summary>
        /// <value>The sample measurement integration time factors.</value>
        [DataMember(Name = "SampleMeasurementIntegrationTimeFactors")]
        public double[] SampleMeasurementIntegrationTimeFactors { get; set; }

        /// <summary>
        /// Gets or sets the sample measurement module integration times ms.
        /// </summary>
        /// <value>The sample measurement module integration times ms.</value>
        [DataMember(Name = "SampleMeasurementModuleIntegrationTimesMs")]
        public double[] SampleMeasurementModuleIntegrationTimesMs { get; set; }

        /// <summary>
        /// Gets or sets the sample measurement averages.
        /// </summary>
        /// <value>The sample measurement averages.</value>
        [DataMember(Name = "SampleMeasurementAverages")]
        public uint[] SampleMeasurementAverages { get; set; }

        /// <summary>
        /// Gets or sets the device category.
        /// </summary>
        /// <value>The device category.</value>
        [DataMember(Name = "DeviceCategory")]
        public string DeviceCategory { get; set; }
        /// <summary>
        /// Gets or sets the continuous lamps lamp switch extended delay.
        /// </summary>
        /// <value>The continuous lamps lamp switch extended delay.</value>
        [DataMember(Name = "ContinuousLampsLampSwitchExtendedDelay")]
        public uint[] ContinuousLampsLampSwitchExtendedDelay { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [use fixed distance].
        /// </summary>
        /// <value><c>true</c> if [use fixed distance]; otherwise, <c>false</c>.</value>
        [DataMember(Name = "UseFixedDistance")]
        public bool UseFixedDistance { get; set; }
        /// <summary>
        /// Gets or sets the fixed distance in mm.
        /// </summary>
        /// <value>The fixed distance in mm.</value>
        [DataMember(Name = "FixedDistanceInMm")]
        public int FixedDistanceInMm { get; set; }
        /// <summary>
        /// Gets or sets the distance compensation a.
        /// </summary>
        /// <value>The distance compensation a.</value>
        [DataMember(Name = "DistanceCompensationA")]
        public double[] DistanceCompensationA { get; set; }
        /// <summary>
        /// Gets or sets the distance compensation b.
        /// </summary>
        /// <value>The distance compensation b.</value>
        [DataMember(Name = "DistanceCompensationB")]
        public double[] DistanceCompensationB { get; set; }
        /// <summary>
        /// Gets or sets the distance compensation m.
        /// </summary>
        /// <value>The distance compensation m.</value>
        [DataMember(Name = "DistanceCompensationM")]
        public double[] DistanceCompensationM { get; set; }
        /// <summary>
        /// Gets or sets the distance compensation n.
        /// </summary>
        /// <value>The distance compensation n.</value>
        [DataMember(Name = "DistanceCompensationN")]
        public double[] DistanceCompensationN { get; set; }
        /// <summary>
        /// Gets or sets the distance compensation p.
        /// </summary>
        /// <value>The distance compensation p.</value>
        [DataMember(Name = "DistanceCompensationP")]
        public double[] DistanceCompensationP { get; set; }
        /// <summary>
        /// Gets or sets the distance compensation q.
        /// </summary>
        /// <value>The distance compensation q.</value>
        [DataMember(Name = "DistanceCompensationQ")]
        public double[] DistanceCompensationQ { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectralReferenceMeasurementResult" /> class.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="measurementUnitName">Name of the measurement unit.</param>
        /// <param name="profileName">Name of the profile.</param>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="rawData">The spectrum data.</param>
        /// <param name="results">The results.</param>
        /// <param name="energyTrends">The energy trends.</param>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="toleranceLevel">The tolerance level.</param>
        /// <param name="detailedError">The detailed error.</param>
        /// <param name="statusFlags">The status flags.</param>
        /// <param name="unsafeFlags">The unsafe flags.</param>
        /// <param name="invalidFlags">The invalid flags.</param>
        /// <param name="normalizationPossible">if set to <c>true</c> [normalization possible].</param>
        public SpectralReferenceMeasurementResult(string processControllerName, string measurementUnitName, string profileName,
            ReferenceMeasurementType referenceMeasurementType, IEnumerable<SpectrumSourceCompensationData> rawData, ResultCollection results,
            IEnumerable<EnergyTrend> energyTrends, DateTime timestamp, ToleranceLevel toleranceLevel, string detailedError,
            ReferenceStatusFlags statusFlags, KeyedSpectralStatusFlagCollection unsafeFlags, KeyedSpectralStatusFlagCollection invalidFlags,
            bool? normalizationPossible)
            : base(processControllerName, measurementUnitName, referenceMeasurementType, timestamp, toleranceLevel)
        {
            // Results is stored as the given reference, not copied, so a clone made by Clone
            // shares the same ResultCollection with the original.
            this.Results = results;
            this.ProfileName = profileName;
            // Start with an empty list so EnergyTrends is never null after this constructor, even
            // when energyTrends is null.
            this.EnergyTrends = new List<EnergyTrend>();

            this.DetailedError = detailedError;

            this.NormalizationPossible = normalizationPossible;

            // Flag collections are cloned so later changes by the caller do not leak into this
            // result; null stays null.
            this.UnsafeFlags = unsafeFlags?.Clone();
            this.InvalidFlags = invalidFlags?.Clone();

            this.StatusFlags = statusFlags;

            if (energyTrends != null)
            {
                // ToList materialises the sequence once, so a lazy query passed in is evaluated
                // here and not again on each read.
                this.EnergyTrends = energyTrends.ToList();
            }

            // Unlike EnergyTrends, RawData stays null when rawData is null, so readers and Clone
            // must cope with a null RawData.
            if (rawData != null)
            {
                this.RawData = rawData.ToList();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectralReferenceMeasurementResult" /> class.
        /// </summary>
        /// <param name="processControllerName">Name of the process controller.</param>
        /// <param name="measurementUnitName">Name of the measurement unit.</param>
        /// <param name="profileName">Name of the profile.</param>
        /// <param name="referenceMeasurementType">Type of the reference measurement.</param>
        /// <param name="rawData">The spectrum data.</param>
        /// <param name="results">The results.</param>
        /// <param name="energyTrends">The energy trends.</param>
        /// <param name="timestamp">The timestamp.</param>
        /// <param name="toleranceLevel">The tolerance level.</param>
        /// <param name="detailedError">The detailed error.</param>
        /// <param name="statusFlags">The status flags.</param>
        /// <param name="unsafeFlags">The unsafe flags.</param>
        /// <param name="invalidFlags">The invalid flags.</param>
        /// <param name="normalizationPossible">if set to <c>true</c> [normalization possible].</param>
        /// <param name="used">if set to <c>true</c> [used].</param>
        /// <param name="cancelled">if set to <c>true</c> [cancelled].</param>
        /// <param name="exceptionMessage">The exception message.</param>
        public SpectralReferenceMeasurementResult(string processControllerName, string measurementUnitName, string profileName,
            ReferenceMeasurementType referenceMeasurementType, IEnumerable<SpectrumSourceCompensationData> rawData, ResultCollection results,
            IEnumerable<EnergyTrend> energyTrends, DateTime timestamp, ToleranceLevel toleranceLevel, string detailedError,
            ReferenceStatusFlags statusFlags, KeyedSpectralStatusFlagCollection unsafeFlags, KeyedSpectralStatusFlagCollection invalidFlags,
            bool? normalizationPossible, bool used, bool cancelled, string exceptionMessage)
            : this(processControllerName, measurementUnitName, profileName, referenceMeasurementType, rawData, results,
                energyTrends, timestamp, toleranceLevel, detailedError, statusFlags, unsafeFlags, invalidFlags, normalizationPossible)
        {
            // These base members are set after the chained constructor has run, so they override
            // whatever the base constructor set.
            this.Cancelled = cancelled;
            this.Used = used;
            this.ExceptionMessage = exceptionMessage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SpectralReferenceMeasurementResult" /> class.
        /// </summary>
        public SpectralReferenceMeasurementResult()
        {
        }

        /// <summary>
        /// Gets or sets the interpolation settings.
        /// </summary>
        /// <value>The interpolation settings.</value>
        [DataMember(Name = "InterpolationSettings")]
        public InterpolationSettings InterpolationSettings { get; set; } = new InterpolationSettings();

        /// <summary>
        /// Gets or sets the internal reference settings.
        /// </summary>
        /// <value>The internal reference settings.</value>
        [DataMember(Name = "InternalReferenceSettings")]
        public InternalReferenceSettings InternalReferenceSettings { get; set; } = new InternalReferenceSettings();

        /// <summary>
        /// Gets or sets the external reference settings.
        /// </summary>
        /// <value>The external reference settings.</value>
        [DataMember(Name = "ExternalReferenceSettings")]
        public SpectralExternalReferenceSettings ExternalReferenceSettings { get; set; } = new SpectralExternalReferenceSettings();

        /// <summary>
        /// Gets or sets the reference measurement settings.
        /// </summary>
        /// <value>The reference measurement settings.</value>
        [DataMember(Name = "ReferenceMeasurementSettings")]
        public ReferenceMeasurementSettings ReferenceMeasurementSettings { get; set; } = new ReferenceMeasurementSettings();

        /// <summary>
        ///     Clones this instance.
        /// </summary>
        /// <returns>ReferenceMeasurementResultBase.</returns>
        public override ReferenceMeasurementResultBase Clone()
        {
            // Null items inside the list are kept as null.
            var cloneSampleFlags = RawData
                ?.Select(spectrumSourceCompensationData => spectrumSourceCompensationData?.Clone() as SpectrumSourceCompensationData).ToList();

            // Energy trends are cloned item by item; a null list stays null here and the
            // constructor then replaces it with an empty list.
            List<EnergyTrend> cloneEnergyTrends = this.EnergyTrends?.Select(energyTrend => energyTrend.Clone() as EnergyTrend).ToList();

                // Only RawData and EnergyTrends are deep-copied, and the flag collections are
                // cloned again by the constructor. Certificates, settings objects, arrays and
                // ModuleData are shared by reference with the original, so changing them in place
                // affects both instances.
                return new SpectralReferenceMeasurementResult(this.ProcessControllerName, this.MeasurementUnitName, this.ProfileName, this.ReferenceMeasurementType, cloneSampleFlags,
                this.Results, cloneEnergyTrends, this.Timestamp, this.ToleranceLevel, this.DetailedError, this.StatusFlags, this.UnsafeFlags,
                this.InvalidFlags, this.NormalizationPossible)
            {
                Used = this.Used,
                Cancelled = this.Cancelled,
                ExceptionMessage = this.ExceptionMessage,
                MinimumCertificate = this.MinimumCertificate,
                MaximumCertificate = this.MaximumCertificate,
                RfbCertificate = this.RfbCertificate,
                AdditionalCorrectionR = this.AdditionalCorrectionR,
                AdditionalCorrectionT = this.AdditionalCorrectionT,
                SampleMeasurementMeasuringTimeMs = this.SampleMeasurementMeasuringTimeMs,
                SampleMeasurementIntegrationTimeFactors = this.SampleMeasurementIntegrationTimeFactors,
                SampleMeasurementModuleIntegrationTimesMs = this.SampleMeasurementModuleIntegrationTimesMs,
                SampleMeasurementAverages = this.SampleMeasurementAverages,
                    InterpolationSettings=this.InterpolationSettings,
                    InternalReferenceSettings=this.InternalReferenceSettings,
                    ExternalReferenceSettings=this.ExternalReferenceSettings,
                    ReferenceMeasurementSettings=this.ReferenceMeasurementSettings,
                    DeviceCategory=this.DeviceCategory,
                    ContinuousLampsLampSwitchExtendedDelay=this.ContinuousLampsLampSwitchExtendedDelay,
                    UseFixedDistance = this.UseFixedDistance,
                    FixedDistanceInMm = this.FixedDistanceInMm,
                    DistanceCompensationA = this.DistanceCompensationA,
                    DistanceCompensationB = this.DistanceCompensationB,
                    DistanceCompensationM = this.DistanceCompensationM,
                    DistanceCompensationN = this.DistanceCompensationN,
                    DistanceCompensationP = this.DistanceCompensationP,
                    DistanceCompensationQ = this.DistanceCompensationQ,
                    ModuleData = ModuleData
            };
        }

        /// <summary>
        /// Not marked as a data member, so a restored instance may not carry the stored value
        /// through this contract; new instances start at CurrentVersion.
        /// </summary>
        public int Version { get; set; } = CurrentVersion;

        public void CopySampleMeasurementParametersFrom(ISpectralMeasurementUnit source)
        {
            // Arrays are copied so later changes on the measurement unit do not alter the values
            // recorded here; a null array on the source stays null.
            SampleMeasurementModuleIntegrationTimesMs = source.SampleMeasurementModuleIntegrationTimesMs?.ShallowCopy();
            SampleMeasurementAverages = source.SampleMeasurementAverages?.ShallowCopy();
            SampleMeasurementIntegrationTimeFactors = source.SampleMeasurementIntegrationTimeFactors?.ShallowCopy();
            SampleMeasurementMeasuringTimeMs = source.SampleMeasurementMeasuringTimeMs;
        }

        /// <summary>
        /// Copies settings by reflection into the existing settings objects rather than replacing
        /// them, so any instances shared with a clone are changed as well.
        /// </summary>
        public void CopySettingsFrom(ISpectralMeasurementUnit source)
        {
            source.CopyPropertiesByReflectionTo(InterpolationSettings,true);
            source.CopyPropertiesByReflectionTo(InternalReferenceSettings,true);
            source.CopyPropertiesByReflectionTo(ExternalReferenceSettings,true);
            source.ReferenceVerification.CopyPropertiesByReflectionTo(ReferenceMeasurementSettings,true);
            DeviceCategory = source.GetDeviceCategory();
            // Distinct removes lamp controls reached more than once during the recursive search,
            // so each lamp adds one delay value. The order follows the search order of the
            // component tree.
            ContinuousLampsLampSwitchExtendedDelay = source.FindChildComponentsOfTypeRecursive<ISpectralContinuousLampControl>().Distinct().Select(x => x.LampSwitchExtendedDelay).ToArray();
            // The fixed-distance and distance-compensation values exist only on
            // SpectralMeasurementUnitBase; for other units they keep their previous values.
            if(source is SpectralMeasurementUnitBase measurementUnitBase)
            {
                this.UseFixedDistance = measurementUnitBase.UseFixedDistance;
                this.FixedDistanceInMm = measurementUnitBase.FixedDistanceInMm;
                // When InfoDistanceCompensation is null, all six coefficient arrays become null
                // together.
                DistanceCompensationA = measurementUnitBase.InfoDistanceCompensation?.A;
                DistanceCompensationB = measurementUnitBase.InfoDistanceCompensation?.B;
                DistanceCompensationM = measurementUnitBase.InfoDistanceCompensation?.M;
                DistanceCompensationN = measurementUnitBase.InfoDistanceCompensation?.N;
                DistanceCompensationP = measurementUnitBase.InfoDistanceCompensation?.P;
                DistanceCompensationQ = measurementUnitBase.InfoDistanceCompensation?.Q;
            }
        }

        /// <summary>
        /// Certificate spectra are stored as references to the unit's objects, not copies.
        /// </summary>
        public void CopyCertificateDataFrom(SpectralMeasurementUnitBase source)
        {
            MinimumCertificate = source.ReflectionMinimumReferenceStandard;
            MaximumCertificate = source.ReflectionMaximumReferenceStandard;
            RfbCertificate = source.ReflectionFeedBack;
            AdditionalCorrectionR = source.AdditionalCorrectionR;
            AdditionalCorrectionT = source.AdditionalCorrectionT;
            // One module entry per spectrum source. Compensation lines are stored only when the
            // matching Has flag is set, and null otherwise, so a missing block can be told apart
            // from an empty one. WavelengthArray keeps only line 0 of the source's wavelength
            // table.
            ModuleData = source.SpectrumSources.Select(x => new SpectralReferenceMeasurementResultModuleData
            {
                SourceType = x.SpectralType,
                AdcMin = x.AdcMin,
                AdcMax = x.AdcMax,
                WavelengthArray = x.WavelengthArray.GetLine(0),
                RevisionPixelLines = x.CompensationInfo.HasRevisionPixelInfo?x.CompensationInfo.RevisionPixelLines:null,
                Lines3S = x.CompensationInfo.Has3SCompensationInfo?x.CompensationInfo.Lines3S:null,
                TemperatureLine = x.CompensationInfo.HasTemperatureCompensationInfo?x.CompensationInfo.InfoTemperatureCompensation?.ConfigLine:null,
                DiffuseStraylightLines = x.CompensationInfo.HasStraylightDiffuseInfo?x.CompensationInfo.InfoStraylightDiffuse?.ConfigLines:null,
                NonLinearityAnd3SData = x.CompensationInfo.InfoNonlinearity?.AdaptedCompensationFields?.Data,
                DirectedStrayLightData = x.CompensationInfo.Matrix,
                SpecSensDataUnit = x.CompensationInfo.InfoSpectralSensitivity?.Label,
                SpecSensData=x.CompensationInfo.InfoSpectralSensitivity?.Weight
            }).ToArray();
        }
    }
}
