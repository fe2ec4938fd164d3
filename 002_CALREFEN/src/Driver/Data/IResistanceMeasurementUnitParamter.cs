namespace CALREFEN.Driver.Data
{
    using CALREFEN.Common;
    using CALREFEN.Driver.Constants;
    using CALREFEN.Driver.Core;
    using System;

    /// <summary>
    /// Configuration for Resistance Measurement
    /// </summary>
    public interface IResistanceMeasurementUnitParamter : IUnitParameter, IBasicExternalReferenceMeasurementSettings
    {
        /// <summary>
        /// The measurement result unit that the underlying device is currently configured to generate
        /// </summary>
        Common.Constants.ResistanceResultUnit OutputResistanceResultUnit { get; }

        /// <summary>
        /// Box Width
        /// </summary>
        ushort MeasBoxWidth { get; set; }
        /// <summary>
        /// Box Height
        /// </summary>
        float MeasBoxHeight { get; set; }
        /// <summary>
        /// Unit is milliseconds, as the name says.
        /// </summary>
        uint SafetyMs { get; set; }
        /// <summary>
        /// Gap between Box
        /// </summary>
        float MeasBoxGap { get; set; }
        /// <summary>
        /// Gets a value which indicates the operation behavior during 
        /// </summary>
        Common.Constants.ResistanceOperationBehavior OperationBehavior { get; set; }
        /// <summary>
        /// Is Distance Compensation Enabled
        /// </summary>
        bool IsDistanceCompensationEnabled { get; set; }
        /// <summary>
        /// Last Zero Measurement (Ignoring miliseconds).
        /// </summary>
        DateTime LastZeroMeasurement { get; }
    }
}
