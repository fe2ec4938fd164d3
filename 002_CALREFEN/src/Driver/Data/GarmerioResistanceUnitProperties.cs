/*
 * Defines the data for Garmerio units: a property set for resistance units, a spectral unit
 * parameter that adds offsets, glass detector and reference settings to SpectralUnitParameter, and
 * three static checks that classify a spectral unit. Each check walks every spectral channel of
 * the unit and every spectrum source of each channel. A check is true only when all sources have
 * the tested runtime type, so the answer depends on the source objects the unit holds, not on any
 * flag of the unit itself. The type of a source is fixed when it is created, by choosing
 * GarmerioIIIPSpectrumSourceParameter or GarmerioIVPSpectrumSourceParameter.
 */
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Serialization;
using CALREFEN.Driver.Constants;

using System;
using System.Linq;
using System.Runtime.Serialization;

namespace CALREFEN.Driver.Data
{
    /// <summary>
    /// Properties of a resistance measurement unit.
    /// </summary>
    [ReflectionKnownType]
    [DataContract]
    public class GarmerioResistanceUnitProperties : IGarmerioResistanceMeasurementUnitProperties,
                                             IBasicGarmerioUnitProperties
    {
        #region IGarmerioResistanceMeasurementUnitProperties Members
        /// <summary>
        /// Properties of a resistance unit; unlike GarmerioResistanceUnitParameter, its offsets are
        /// serialized under their own property names.
        /// </summary>
        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// These are DataMembers without Name, so their serialized names follow the property names
        /// and change if the properties are renamed.
        /// </summary>
        [DataMember]
        public double LateralOffset { get; set; }

        [DataMember]
        public double LongitudinalOffset { get; set; }

        /// <summary>
        /// Head and spot diameters are plain doubles; no range or relation between them is enforced
        /// here.
        /// </summary>
        [DataMember]
        public double MeasurementHeadDiameter { get; set; }

        [DataMember]
        public double MeasurementSpotDiameter { get; set; }
        #endregion

        /// <summary>
        /// Declared outside the interface region. A member of the same name and type also exists on
        /// both Garmerio unit parameter classes.
        /// </summary>
        [DataMember]
        public CALREFEN.Common.Data.DigitalOutConfiguration HardwareTriggerBits { get; set; }
    }

    /// <summary>
    /// Parameters of a spectral measurement unit.
    /// </summary>
    [Serializable]
    [DataContract]
    public class GarmerioSpectralUnitParameter : SpectralUnitParameter,
                                                 IGarmerioSpectralUnitProperties,
                                                 IBasicGarmerioUnitProperties,
                                                 IGlassDetectorProperties
    {
        #region [IGarmerioSpectralUnitProperties Members]

        /// <summary>
        /// Same serialized names as in GarmerioResistanceUnitParameter, so the offsets of both unit
        /// kinds appear under ParallelOffset and OrthogonalOffset.
        /// </summary>
        [DataMember(Name = "ParallelOffset")]
        public double LateralOffset { get; set; }

        [DataMember(Name = "OrthogonalOffset")]
        public double LongitudinalOffset { get; set; }

        /// <summary>
        /// Stored independently of the glass detector members below, which keep their values
        /// whatever this flag says.
        /// </summary>
        [DataMember(Name = "HasGlassDetector")]
        public bool HasGlassDetector { get; set; }

        [DataMember(Name = "MeasurementHeadDiameter")]
        public double MeasurementHeadDiameter { get; set; }

        [DataMember(Name = "MeasurementSpotDiameter")]
        public double MeasurementSpotDiameter { get; set; }

        #endregion

        #region [IGlassDetectorProperties Members]

        [DataMember(Name = "GlassDetectorDelay")]
        public double GlassDetectorDelay { get; set; }

        [DataMember(Name = "GlassDetectorSpotDiameter")]
        public double GlassDetectorSpotDiameter { get; set; }

        /// <summary>
        /// An int kept apart from the four fixed offset pairs below; this class does not link the
        /// count to which pairs hold values.
        /// </summary>
        [DataMember(Name = "GlassDetectorCount")]
        public int GlassDetectorCount { get; set; }

        /// <summary>
        /// Each detector slot, 1 to 4, has a parallel and an orthogonal offset. These follow the
        /// ParallelOffset and OrthogonalOffset naming under which the unit's own offsets are
        /// serialized.
        /// </summary>
        [DataMember(Name = "GlassDetector1ParallelOffset")]
        public double GlassDetector1ParallelOffset { get; set; }

        [DataMember(Name = "GlassDetector1OrthogonalOffset")]
        public double GlassDetector1OrthogonalOffset { get; set; }

        [DataMember(Name = "GlassDetector2ParallelOffset")]
        public double GlassDetector2ParallelOffset { get; set; }

        [DataMember(Name = "GlassDetector2OrthogonalOffset")]
        public double GlassDetector2OrthogonalOffset { get; set; }

        [DataMember(Name = "GlassDetector3ParallelOffset")]
        public double GlassDetector3ParallelOffset { get; set; }

        [DataMember(Name = "GlassDetector3OrthogonalOffset")]
        public double GlassDetector3OrthogonalOffset { get; set; }

        [DataMember(Name = "GlassDetector4ParallelOffset")]
        public double GlassDetector4ParallelOffset { get; set; }

        [DataMember(Name = "GlassDetector4OrthogonalOffset")]
        public double GlassDetector4OrthogonalOffset { get; set; }

        #endregion

        #region [IBasicGarmerioUnitProperties Members]

        /// <summary>
        /// Private setter and not assigned in the constructor, so a new instance holds the enum's
        /// default. Only deserialization or code inside this class changes it.
        /// </summary>
        [DataMember(Name = "ReferenceStandardType")]
        public ReferenceStandardType ReferenceStandardType { get; private set; }

        /// <summary>
        /// Hardware options kept as settable flags, independent of the reference positions below.
        /// </summary>
        [DataMember(Name = "HasSwivelingWhiteReference")]
        public bool HasSwivelingWhiteReference { get; set; }

        [DataMember(Name = "HasDustCover")]
        public bool HasDustCover { get; set; }

        /// <summary>
        /// Three reference positions, one each for black, white diffuse and white mirror, stored as
        /// doubles.
        /// </summary>
        [DataMember(Name = "ReferencePositionBlack")]
        public double ReferencePositionBlack { get; set; }

        [DataMember(Name = "ReferencePositionWhiteDiffuse")]
        public double ReferencePositionWhiteDiffuse { get; set; }

        [DataMember(Name = "ReferencePositionWhiteMirror")]
        public double ReferencePositionWhiteMirror { get; set; }

        /// <summary>
        /// A DataMember without Name, serialized as HardwareTriggerBits like the same member on
        /// GarmerioResistanceUnitParameter.
        /// </summary>
        [DataMember]
        public CALREFEN.Common.Data.DigitalOutConfiguration HardwareTriggerBits { get; set; }

        #endregion

        /// <summary>
        /// Passes every argument unchanged to SpectralUnitParameter; the Garmerio and glass
        /// detector properties start at their defaults and are set afterwards.
        /// </summary>
        public GarmerioSpectralUnitParameter(Guid uniqueId,
                                             string name,
                                             TriggerModeCollection availableTriggerModes,
                                             CALREFEN.Composables.TriggerMode triggerMode,
                                             OperationBehaviorCollection availableOperationBehaviours,
                                             bool isInitialized,
                                             bool isEnabled,
                                             double measurementTimeMs,
                                             double durationBetweenMs,
                                             bool isStreamModeAcceleratedByHardware,
                                             UInt32 streamDelayMs,
                                             UInt32 streamIntervalMs,
                                             UInt32 streamCycleCount,
                                             bool synchronizeMeasurements,
                                             bool sampleMeasurementUseManualIntegrationTime,
                                             double sampleMeasurementMeasuringTimeMs,
                                             double[] sampleMeasurementIntegrationTimeFactors,
                                             double[] sampleMeasurementModuleIntegrationTimesMs,
                                             UInt32[] sampleMeasurementAverages,
                                             double referenceMeasurementMeasuringTimeMs,
                                             double[] referenceMeasurementModuleIntegrationTimesMs,
                                             UInt32[] referenceMeasurementAverages,
                                             bool allowExternalReferencing)
            : base(uniqueId,
                   name,
                   availableTriggerModes,
                   triggerMode,
                   availableOperationBehaviours,
                   isInitialized,
                   isEnabled,
                   measurementTimeMs,
                   durationBetweenMs,
                   isStreamModeAcceleratedByHardware,
                   streamDelayMs,
                   streamIntervalMs,
                   streamCycleCount,
                   synchronizeMeasurements,
                   sampleMeasurementUseManualIntegrationTime,
                   sampleMeasurementMeasuringTimeMs,
                   sampleMeasurementIntegrationTimeFactors,
                   sampleMeasurementModuleIntegrationTimesMs,
                   sampleMeasurementAverages,
                   referenceMeasurementMeasuringTimeMs,
                   referenceMeasurementModuleIntegrationTimesMs,
                   referenceMeasurementAverages,
                   allowExternalReferencing)
        {
        }

        /// <summary>
        /// Check if the device is Garmerio IIIP or not.
        /// </summary>
        /// <param name="spectralUnitParameter">device parameters</param>
        /// <returns>true if the unit is IIIP otherwise false</returns>
        public static bool IsGarmerioIIIP(SpectralUnitParameter spectralUnitParameter)
        {
            // All is true on empty sequences, so a unit without channels, or with channels lacking
            // sources, counts as IIIP, and also as IVP and Garmerio at once.
            return spectralUnitParameter.SpectralChannelParameters.All(pcp => pcp.SpectrumSourceParameters.All(ssp => ssp is GarmerioIIIPSpectrumSourceParameter));
        }

        /// <summary>
        /// Check if the device is Garmerio or not.
        /// </summary>
        /// <param name="spectralUnitParameter">device parameters</param>
        /// <returns>true if the unit is Garmerio otherwise false</returns>
        public static bool IsGarmerio(SpectralUnitParameter spectralUnitParameter)
        {
            // Tests the shared base type, so it is true whenever IsGarmerioIIIP or IsGarmerioIVP
            // is true. It is also true when one channel holds an IIIP and an IVP source. A single
            // source of any other SpectrumSourceParameter type makes it false.
            return spectralUnitParameter.SpectralChannelParameters.All(pcp => pcp.SpectrumSourceParameters.All(ssp => ssp is GarmerioSpectrumSourceParameterBase));
        }

        /// <summary>
        /// Check if the device is Garmerio IVP or not.
        /// </summary>
        /// <param name="spectralUnitParameter">device parameters</param>
        /// <returns>true if the unit is IVP otherwise false</returns>
        public static bool IsGarmerioIVP(SpectralUnitParameter spectralUnitParameter)
        {
            // Same empty-sequence rule as IsGarmerioIIIP; a unit with sources of both variants is
            // neither IIIP nor IVP.
            return spectralUnitParameter.SpectralChannelParameters.All(pcp => pcp.SpectrumSourceParameters.All(ssp => ssp is GarmerioIVPSpectrumSourceParameter));
        }
    }
}
