namespace CALREFEN.Driver.Data
{
    using CALREFEN.Common.Data;
    using CALREFEN.Composables;
    using CALREFEN.Driver.Constants;
    using System.Runtime.Serialization;

    /// <summary>
    /// The serialized names ParallelOffset and OrthogonalOffset differ from the property names, so
    /// stored data keeps the old keys.
    /// </summary>
    public interface IBasicGarmerioUnitProperties
    {
        /// <summary>
        ///     Gets a value which indicates an offset to the operation/transportation plane.
        /// </summary>
        [DataMember(Name = "ParallelOffset")]
        [Property("ParallelOffset", "LateralOffset", "Sizes and Offsets", "LateralOffsetDescription",
            0.0, SortOrder = 41)]
        double LateralOffset { get; set; }

        /// <summary>
        ///     Gets a value which indicates an offset to the operation/transportation direction.
        /// </summary>
        [DataMember(Name = "OrthogonalOffset")]
        [Property("OrthogonalOffset", "LongitudinalOffset", "Sizes and Offsets",
           "LongitudinalOffsetDescription", 0.0, SortOrder = 40)]
        double LongitudinalOffset { get; set; }

        /// <summary>
        ///     Gets a value which indicates the diameter of the measurement head (around the cassegrain optics).
        /// </summary>
        [DataMember(Name = "MeasurementHeadDiameter")]
        [Property("MeasurementHeadDiameter", "Measurement Head Diameter", "Sizes and Offsets",
           "MeasurementHeadDiameter_Description", 120.0,
            MinValue = 1, SortOrder = 43)]
        double MeasurementHeadDiameter { get; set; }

        /// <summary>
        ///     Gets a value which indicates the diameter of the measurement spot (sensitive area).
        /// </summary>
        [DataMember(Name = "MeasurementSpotDiameter")]
        [Property("MeasurementSpotDiameter", "Measurement Spot Diameter", "Sizes and Offsets",
         "MeasurementSpotDiameter_Description", 15.0,
              MinValue = 1, SortOrder = 44)]
        double MeasurementSpotDiameter { get; set; }

        /// <summary>
        ///     Trigger bits activated at trigger signal.
        /// </summary>
        [DataMember(Name = "HardwareTriggerBits")]
        DigitalOutConfiguration HardwareTriggerBits { get; set; }
    }
}
