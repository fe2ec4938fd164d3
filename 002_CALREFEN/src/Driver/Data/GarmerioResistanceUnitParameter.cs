/*
 * Carries the settings of a resistance measurement unit for data contract serialization:
 * UnitParameter's trigger and stream settings plus offsets, head and spot diameters, measuring box
 * values, hardware trigger bits and external reference settings. The constructor forwards the
 * shared arguments to UnitParameter and sets only LastZeroMeasurement. Every other member here
 * starts at its default and is assigned through its setter afterwards.
 */
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Serialization;
using CALREFEN.Driver.Constants;

using System;
using System.Runtime.Serialization;

namespace CALREFEN.Driver.Data
{
    [Serializable]
    [DataContract]
    public class GarmerioResistanceUnitParameter : UnitParameter,
                                                   IGarmerioResistanceMeasurementUnitProperties,
                                                   IBasicGarmerioUnitProperties
    {

        /// <summary>
        /// streamDelayMs ends up in UnitParameter.MeasurementDelayMs. MeasurementDurationMs and
        /// DurationBetweenMeasurementsMs are not passed, so they stay 0.
        /// </summary>
        public GarmerioResistanceUnitParameter(Guid uniqueId, 
                                               String name, 
                                               TriggerModeCollection availableTriggerModeCollection, 
                                               CALREFEN.Composables.TriggerMode triggerMode, 
                                               Boolean isInitialized, 
                                               Boolean isEnabled, 
                                               Boolean isStreamModeAcceleratedByHardware, 
                                               UInt32 streamDelayMs, 
                                               UInt32 streamIntervalMs, 
                                               UInt32 streamCycleCount,
                                               DateTime lastZeroMeasurement)
            : base(uniqueId, 
                   name, 
                   availableTriggerModeCollection, 
                   triggerMode, 
                   isInitialized, 
                   isEnabled, 
                   isStreamModeAcceleratedByHardware, 
                   streamDelayMs, 
                   streamIntervalMs, 
                   streamCycleCount)
        {
            // Stored as passed, with no change to its DateTimeKind.
            this.LastZeroMeasurement = lastZeroMeasurement;
        }

        [DataMember(Name="OperationBehavior")]
        public CALREFEN.Common.Constants.ResistanceOperationBehavior OperationBehavior { get; set; }

        /// <summary>
        /// Serialized under ParallelOffset and OrthogonalOffset, the same names
        /// GarmerioSpectralUnitParameter uses, so renaming these properties keeps stored data
        /// readable but changing the Name values does not.
        /// </summary>
        [DataMember(Name = "ParallelOffset")]
        public double LateralOffset { get; set; }

        [DataMember(Name = "OrthogonalOffset")]
        public double LongitudinalOffset { get; set; }

        [DataMember(Name = "MeasurementHeadDiameter")]
        public double MeasurementHeadDiameter { get; set; }

        [DataMember(Name = "MeasurementSpotDiameter")]
        public double MeasurementSpotDiameter { get; set; }

        [DataMember(Name="IsDistanceCompensationEnabled")]
        public bool IsDistanceCompensationEnabled { get; set; }
        
        /// <summary>
        /// Protected setter, so outside this class and its subclasses only the constructor argument
        /// or deserialization decides the value.
        /// </summary>
        [DataMember(Name = "LastZeroMeasurement")]
        public DateTime LastZeroMeasurement { get; protected set; }
        
        /// <summary>
        /// The constructor does not set it, so a new instance holds the enum's default until a
        /// subclass or deserialization assigns it.
        /// </summary>
        [DataMember(Name = "OutputResistanceResultUnit")]
        public CALREFEN.Common.Constants.ResistanceResultUnit OutputResistanceResultUnit { get; protected set; }

        [DataMember(Name = "MeasBoxWidth")]
        public UInt16 MeasBoxWidth { get; set; }

        [DataMember(Name = "MeasBoxHeight")]
        public float MeasBoxHeight { get; set; }

        [DataMember(Name = "SafetyMs")]
        public UInt32 SafetyMs { get; set; }

        [DataMember(Name = "MeasBoxGap")]
        public float MeasBoxGap { get; set; }

        /// <summary>
        /// From here on members have no Name, so the property names are the serialized names and
        /// renaming one changes the stored data.
        /// </summary>
        [DataMember]
        public CALREFEN.Common.Data.DigitalOutConfiguration HardwareTriggerBits { get; set; }

        [DataMember]
        public bool AutomaticExternalReferenceMeasurement { get; set; }

        [DataMember]
        public int ExternalReferenceMeasurementGroupingIndex { get; set; }

        [DataMember]
        public int MaxRefreshTimeInSecondsForExternalReference { get; set; }
        
        /// <summary>
        /// Nullable, so "no value" can be stored and serialized apart from the non-nullable
        /// MaxRefreshTimeInSecondsForExternalReference above.
        /// </summary>
        [DataMember]
        public int? MaxRefreshTimeInSecondsForExternalReferenceOverride { get; set; }

        /// <summary>
        /// Serialized as KarenzTimeInSecondsForExternalReference, not under the property name.
        /// </summary>
        [DataMember(Name = "KarenzTimeInSecondsForExternalReference")]
        public int DefermentPeriodForExternalReference { get; set; }
    }
}
