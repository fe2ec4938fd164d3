/*
 * Captures the outcome of a spectral reference measurement together with settings and calibration
 * data taken from the measurement unit. The constructors take the measured results, raw data,
 * energy trends and status flags. The Copy methods then pull sample measurement parameters,
 * settings and certificate data from a unit, and of these only CopyCertificateDataFrom fills the
 * per-source SpectralReferenceMeasurementResultModuleData entries. Clone duplicates the raw data
 * and energy trend items but shares results, spectra, arrays and settings objects with the
 * original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Math.Calculation;
using CALREFEN.OceanOptics;
using CALREFEN.Driver.Constants;

namespace CALREFEN.Toolkit.Process.Referencing
{
    /// <summary>
    /// One entry per spectrum source, filled by CopyCertificateDataFrom: the ADC limits, the first
    /// wavelength row and that source's compensation configuration lines and data; a line array is
    /// null where the source reports no such information.
    /// </summary>
    [Serializable]
    [DataContract(Name = "SpectralReferenceMeasurementResultModuleData")]
    public class SpectralReferenceMeasurementResultModuleData
    {
        [DataMember(Name = "SourceType")]
        public SpectralMeasurementChannelType SourceType { get; set; }

        [DataMember(Name = "AdcMin")]
        public double AdcMin { get; set; }
        [DataMember(Name = "AdcMax")]
        public double AdcMax { get; set; }
        [DataMember(Name = "WavelengthArray")]
        public double[] WavelengthArray { get; set; }
        [DataMember(Name = "RevisionPixelLines")]
        public string[] RevisionPixelLines { get; set; }
        [DataMember(Name = "Lines3S")]
        public string[] Lines3S { get; set; }
        [DataMember(Name = "DiffuseStraylightLines")]
        public string[] DiffuseStraylightLines { get; set; }
        [DataMember(Name = "TemperatureLine")]
        public string TemperatureLine { get; set; }
        [DataMember(Name = "NonLinearityAnd3SData")]
        public double[][] NonLinearityAnd3SData { get; set; }
        [DataMember(Name = "DirectedStrayLightData")]
        public double[][] DirectedStrayLightData { get; set; }
        [DataMember(Name = "SpecSensDataUnit")]
        public string SpecSensDataUnit { get; set; }
        [DataMember(Name = "SpecSensData")]
        public double[] SpecSensData { get; set; }

        public SpectralReferenceMeasurementResultModuleData()
        {
        }
    }

    [Serializable]
    [DataContract]
    [KnownType(typeof(EnergyTrend))]
    [KnownType(typeof(SpectrumSourceCompensationData))]
    [ReflectionKnownType]
    public class SpectralReferenceMeasurementResult : ReferenceMeasurementResultBase
    {
        public const int CurrentVersion = 2;

        /// <summary>
        /// Version has no DataMember attribute, so data contract serialization does not write it; a
        /// newly constructed instance starts at CurrentVersion.
        /// </summary>
        public int Version { get; set; } = CurrentVersion;

        [DataMember]
        public ResultCollection Results { get; set; }

        /// <summary>
        /// The five distance compensation arrays are public fields; CopySettingsFrom sets them from
        /// InfoDistanceCompensation only when the source is a SpectralMeasurementUnitBase, and to
        /// null when that unit has no distance compensation info.
        /// </summary>
        [DataMember]
        public double[] DistanceCompensationA;

        [DataMember]
        public double[] DistanceCompensationB;

        [DataMember]
        public double[] DistanceCompensationM;

        [DataMember]
        public double[] DistanceCompensationN;

        [DataMember]
        public double[] DistanceCompensationP;

        [DataMember]
        public List<EnergyTrend> EnergyTrends { get; set; }

        [DataMember]
        public List<SpectrumSourceCompensationData> RawData { get; set; }

        [DataMember]
        public string ProfileName { get; set; }

        [DataMember]
        public string DetailedError { get; set; }

        [DataMember]
        public bool? NormalizationPossible { get; set; }

        /// <summary>
        /// CopyCertificateDataFrom replaces this array as a whole, and Clone shares it by
        /// reference.
        /// </summary>
        [DataMember]
        public SpectralReferenceMeasurementResultModuleData[] ModuleData;

        /// <summary>
        /// Both flag collections are stored as returned by their Clone method rather than as
        /// passed; a null argument stays null.
        /// </summary>
        [DataMember]
        public KeyedSpectralStatusFlagCollection UnsafeFlags { get; set; }

        [DataMember]
        public KeyedSpectralStatusFlagCollection InvalidFlags { get; set; }

        [DataMember]
        public Spectrum MinimumCertificate { get; set; }

        [DataMember]
        public Spectrum MaximumCertificate { get; set; }

        [DataMember]
        public Spectrum RfbCertificate { get; set; }

        [DataMember]
        public Spectrum AdditionalCorrectionR { get; set; }

        [DataMember]
        public Spectrum AdditionalCorrectionT { get; set; }

        [DataMember]
        public ReferenceStatusFlags StatusFlags { get; set; }

        [DataMember]
        public double SampleMeasurementMeasuringTimeMs { get; set; }

        /// <summary>
        /// The sample measurement arrays are set by CopySampleMeasurementParametersFrom and stay
        /// null until then or when the source has none.
        /// </summary>
        [DataMember]
        public double[] SampleMeasurementIntegrationTimeFactors { get; set; }

        [DataMember]
        public double[] SampleMeasurementModuleIntegrationTimesMs { get; set; }

        [DataMember]
        public uint[] SampleMeasurementAverages { get; set; }
        
        /// <summary>
        /// These settings objects are created up front because CopySettingsFrom copies properties
        /// into the existing instances instead of assigning new ones.
        /// </summary>
        [DataMember]
        public InterpolationSettings InterpolationSettings { get; set; } = new InterpolationSettings();
        
        [DataMember]
        public InternalReferenceSettings InternalReferenceSettings { get; set; } = new InternalReferenceSettings();
        
        [DataMember]
        public SpectralExternalReferenceSettings ExternalReferenceSettings { get; set; } = new SpectralExternalReferenceSettings();
        
        [DataMember]
        public ReferenceMeasurementSettings ReferenceMeasurementSettings { get; set; } = new ReferenceMeasurementSettings();

        [DataMember]
        public string DeviceCategory { get; set; }

        /// <summary>
        /// Holds one LampSwitchExtendedDelay per distinct continuous lamp control found under the
        /// unit, in search order; it is empty when no such control exists.
        /// </summary>
        [DataMember]
        public uint[] ContinuousLampsLampSwitchExtendedDelay { get; set; }

        [DataMember]
        public bool UseFixedDistance { get; set; }

        [DataMember]
        public int FixedDistanceInMm { get; set; }
               
        public SpectralReferenceMeasurementResult(string processControllerName, string measurementUnitName, string profileName, ReferenceMeasurementType referenceMeasurementType,
            IEnumerable<SpectrumSourceCompensationData> rawData, ResultCollection results, IEnumerable<EnergyTrend> energyTrends, DateTime timestamp, ToleranceLevel toleranceLevel
            , string detailedError, ReferenceStatusFlags statusFlags, KeyedSpectralStatusFlagCollection unsafeFlags, KeyedSpectralStatusFlagCollection invalidFlags, bool? normalizationPossible)
            : base(processControllerName, measurementUnitName, referenceMeasurementType, timestamp, toleranceLevel)
        {
            // Results is kept by reference, not copied.
            Results = results;
            ProfileName = profileName;
            // Starts as an empty list so a null energyTrends argument still leaves a usable
            // collection; the check below replaces it with a list copy of the argument.
            EnergyTrends = new List<EnergyTrend>();
            DetailedError = detailedError;
            NormalizationPossible = normalizationPossible;
            UnsafeFlags = unsafeFlags?.Clone();
            InvalidFlags = invalidFlags?.Clone();
            StatusFlags = statusFlags;

            if (energyTrends != null)
                EnergyTrends = energyTrends.ToList();

            // Unlike EnergyTrends, RawData stays null when no raw data is passed.
            if (rawData != null)
                RawData = rawData.ToList();
        }

        public SpectralReferenceMeasurementResult(string processControllerName, string measurementUnitName, string profileName, ReferenceMeasurementType referenceMeasurementType, 
            IEnumerable<SpectrumSourceCompensationData> rawData, ResultCollection results, IEnumerable<EnergyTrend> energyTrends, DateTime timestamp, ToleranceLevel toleranceLevel
            , string detailedError, ReferenceStatusFlags statusFlags, KeyedSpectralStatusFlagCollection unsafeFlags, KeyedSpectralStatusFlagCollection invalidFlags, bool? normalizationPossible
            , bool used, bool cancelled, string exceptionMessage)
            : this(processControllerName, measurementUnitName, profileName, referenceMeasurementType, rawData, results, energyTrends, timestamp, toleranceLevel
                  , detailedError, statusFlags, unsafeFlags, invalidFlags, normalizationPossible)
        {
            // These three base properties are set after the chained constructor has filled
            // everything else.
            Cancelled = cancelled;
            Used = used;
            ExceptionMessage = exceptionMessage;
        }

        public SpectralReferenceMeasurementResult() { }

        public override ReferenceMeasurementResultBase Clone()
        {
            // Each raw data item is cloned; a null item stays null, and an item whose Clone
            // returns another type becomes null through the as cast.
            var rawData = RawData?.Select(spectrumSourceCompensationData => spectrumSourceCompensationData?.Clone() as SpectrumSourceCompensationData).ToList();
            // Energy trends are cloned item by item, and the constructor then turns the sequence
            // into a new list.
            var energyTrends = EnergyTrends?.Select(energyTrend => energyTrend.Clone() as EnergyTrend).ToList();

            // Results and everything in the initializer below, including spectra, arrays, settings
            // objects and ModuleData, are shared with the original; the flag collections pass
            // through Clone again in the constructor, and Version is not listed, so the clone
            // starts at CurrentVersion.
            var result = new SpectralReferenceMeasurementResult(ProcessControllerName, MeasurementUnitName, ProfileName, ReferenceMeasurementType, rawData, Results,
                energyTrends, Timestamp, ToleranceLevel, DetailedError, StatusFlags, UnsafeFlags, InvalidFlags, NormalizationPossible)
            {
                MinimumCertificate = MinimumCertificate,
                MaximumCertificate = MaximumCertificate,
                RfbCertificate = RfbCertificate,
                AdditionalCorrectionR = AdditionalCorrectionR,
                AdditionalCorrectionT = AdditionalCorrectionT,
                SampleMeasurementMeasuringTimeMs = SampleMeasurementMeasuringTimeMs,
                SampleMeasurementIntegrationTimeFactors = SampleMeasurementIntegrationTimeFactors,
                SampleMeasurementModuleIntegrationTimesMs = SampleMeasurementModuleIntegrationTimesMs,
                SampleMeasurementAverages = SampleMeasurementAverages,
                InterpolationSettings = InterpolationSettings,
                InternalReferenceSettings = InternalReferenceSettings,
                ExternalReferenceSettings = ExternalReferenceSettings,
                ReferenceMeasurementSettings = ReferenceMeasurementSettings,
                DeviceCategory = DeviceCategory,
                ContinuousLampsLampSwitchExtendedDelay = ContinuousLampsLampSwitchExtendedDelay,
                Used = Used,
                Cancelled = Cancelled,
                ExceptionMessage = ExceptionMessage,
                UseFixedDistance = UseFixedDistance,
                FixedDistanceInMm = FixedDistanceInMm,
                DistanceCompensationA = DistanceCompensationA,
                DistanceCompensationB = DistanceCompensationB,
                DistanceCompensationM = DistanceCompensationM,
                DistanceCompensationN = DistanceCompensationN,
                DistanceCompensationP = DistanceCompensationP,
                ModuleData = ModuleData
            };

            return result;
        }

        public void CopySampleMeasurementParametersFrom(ISpectralMeasurementUnit source)
        {
            // Each array is taken through ShallowCopy instead of being assigned directly, and a
            // null source array leaves the property null.
            SampleMeasurementModuleIntegrationTimesMs = source.SampleMeasurementModuleIntegrationTimesMs?.ShallowCopy();
            SampleMeasurementAverages = source.SampleMeasurementAverages?.ShallowCopy();
            SampleMeasurementIntegrationTimeFactors = source.SampleMeasurementIntegrationTimeFactors?.ShallowCopy();
            SampleMeasurementMeasuringTimeMs = source.SampleMeasurementMeasuringTimeMs;
        }

        public void CopySettingsFrom(ISpectralMeasurementUnit source)
        {
            // Properties of the unit are copied by reflection onto the existing settings objects;
            // the reference measurement settings come from the unit's ReferenceVerification object
            // instead of the unit itself.
            source.CopyPropertiesByReflectionTo(InterpolationSettings, true);
            source.CopyPropertiesByReflectionTo(InternalReferenceSettings, true);
            source.CopyPropertiesByReflectionTo(ExternalReferenceSettings, true);
            source.ReferenceVerification.CopyPropertiesByReflectionTo(ReferenceMeasurementSettings, true);
            DeviceCategory = source.GetDeviceCategory();

            // Distinct drops a lamp control found more than once in the recursive search, so each
            // control adds one delay; for example, two lamps with delays 100 and 250 give {100,
            // 250} in search order.
            ContinuousLampsLampSwitchExtendedDelay = source.FindChildComponentsOfTypeRecursive<ISpectralContinuousLampControl>().Distinct().Select(x => x.LampSwitchExtendedDelay).ToArray();

            // Fixed distance and distance compensation are copied only from
            // SpectralMeasurementUnitBase sources; for any other unit these members keep their
            // current values.
            if (source is SpectralMeasurementUnitBase specMU)
            {
                this.UseFixedDistance = specMU.UseFixedDistance;
                this.FixedDistanceInMm = specMU.FixedDistanceInMm;
                this.DistanceCompensationA = specMU.InfoDistanceCompensation?.A;
                this.DistanceCompensationB = specMU.InfoDistanceCompensation?.B;
                this.DistanceCompensationM = specMU.InfoDistanceCompensation?.M;
                this.DistanceCompensationN = specMU.InfoDistanceCompensation?.N;
                this.DistanceCompensationP = specMU.InfoDistanceCompensation?.P;
            }
        }

        public void CopyCertificateDataFrom(SpectralMeasurementUnitBase source)
        {
            // Certificate and correction spectra are assigned by reference from the unit.
            MinimumCertificate = source.ReflectionMinimumReferenceStandard;
            MaximumCertificate = source.ReflectionMaximumReferenceStandard;
            RfbCertificate = source.ReflectionFeedBack;
            AdditionalCorrectionR = source.AdditionalCorrectionR;
            AdditionalCorrectionT = source.AdditionalCorrectionT;

            // Builds one entry per spectrum source, in source order, replacing any earlier
            // ModuleData; only the first row of each wavelength array is kept, and each optional
            // configuration line is null when its Has flag on the compensation info is false.
            this.ModuleData = source.SpectrumSources.Select(x => new SpectralReferenceMeasurementResultModuleData
            {
                SourceType = x.SpectralType,
                AdcMin = x.AdcMin,
                AdcMax = x.AdcMax,
                WavelengthArray = x.WavelengthArray.GetLine(0),
                RevisionPixelLines = x.CompensationInfo.HasRevisionPixelInfo ? x.CompensationInfo.RevisionPixelLines : null,
                Lines3S = x.CompensationInfo.Has3SCompensationInfo ? x.CompensationInfo.Lines3S : null,
                TemperatureLine = x.CompensationInfo.HasTemperatureCompensationInfo ? x.CompensationInfo.InfoTemperatureCompensation?.ConfigLine : null,
                DiffuseStraylightLines = x.CompensationInfo.HasStraylightDiffuseInfo ? x.CompensationInfo.InfoStraylightDiffuse?.ConfigLines : null,
                NonLinearityAnd3SData = x.CompensationInfo.InfoNonlinearity?.AdaptedCompensationFields?.Data,
                DirectedStrayLightData = x.CompensationInfo.Matrix,
                SpecSensDataUnit = x.CompensationInfo.InfoSpectralSensitivity?.Label,
                SpecSensData = x.CompensationInfo.InfoSpectralSensitivity?.Weight
            }).ToArray();
        }
    }
}
