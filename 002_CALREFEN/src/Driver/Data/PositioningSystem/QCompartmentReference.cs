/*
 * Holds conveyor, traverse and sample holder geometry plus traverse velocity and acceleration
 * settings, and compares two such references value by value. Pattern's legacy path conversion
 * works only with this compartment type. It throws if a load layout is set and the compartment is
 * another type.
 */
namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System;
    
    /// <summary>
    /// Represents a container for all parameters describing the positioning system
    /// compartment geometry and motion properties.
    /// </summary>
    [Serializable]
    public class QCompartmentReference : CompartmentReference
    {
        #region Properties
        
        public double ConveyorWidthMm { get; set; }
        /// <summary>
        /// When converting a pattern to a legacy path, this plus LoadOffset in mm is added to every
        /// longitudinal position, unless the preset is a sample holder or overrun preset.
        /// </summary>
        public double ConveyorOffsetMm { get; set; }
        public double TraverseLengthMm { get; set; }
        public double TraverseThicknessMm { get; set; }
        public double MeasurementUnitsOffsetMm { get; set; }
        public double TraverseMinimumVelocityMmSec { get; set; }
        public double TraverseMaximumVelocityMmSec { get; set; }
        public double TraverseVelocityPrecisionMmSec { get; set; }
        public double TraverseDefaultAcceleration { get; set; }
        public double MeasurementTimeOffsetMs { get; set; }

        public bool HasSampleHolder { get; set; }
        public double SampleHolderWidth { get; set; }
        public double SampleHolderLength { get; set; }
        /// <summary>
        /// Replaces ConveyorOffsetMm as the longitudinal base offset for sample holder and overrun
        /// presets.
        /// </summary>
        public double SampleHolderOffset { get; set; }
        public double SampleHolderHoleLeftOffset { get; set; }
        public double SampleHolderHoleRightOffset { get; set; }
        public double SampleHolderHoleTopOffset { get; set; }
        /// <summary>
        /// Added to SampleHolderOffset for sample holder and overrun presets; for example, 100 and
        /// 20 shift every longitudinal position by 120.
        /// </summary>
        public double SampleHolderHoleBottomOffset { get; set; }
        public double SampleHolderHoleCornerRadius { get; set; }

        #endregion

        public override bool Equals(CompartmentReference r)
        {
            // A null argument or a PCompartmentReference makes the cast yield null, so the result
            // is false.
            var c = r as QCompartmentReference;

            // Each field is compared with ==, so values that differ only by rounding count as
            // unequal.
            return c != null &&
                base.Equals(r) &&
                ConveyorWidthMm == c.ConveyorWidthMm &&
                ConveyorOffsetMm == c.ConveyorOffsetMm &&
                MeasurementTimeOffsetMs == c.MeasurementTimeOffsetMs &&
                TraverseDefaultAcceleration == c.TraverseDefaultAcceleration &&
                TraverseLengthMm == c.TraverseLengthMm &&
                TraverseThicknessMm == c.TraverseThicknessMm &&
                MeasurementUnitsOffsetMm == c.MeasurementUnitsOffsetMm &&
                TraverseMaximumVelocityMmSec == c.TraverseMaximumVelocityMmSec &&
                TraverseMinimumVelocityMmSec == c.TraverseMinimumVelocityMmSec &&
                TraverseVelocityPrecisionMmSec == c.TraverseVelocityPrecisionMmSec &&
                HasSampleHolder == c.HasSampleHolder &&
                SampleHolderLength == c.SampleHolderLength &&
                SampleHolderWidth == c.SampleHolderWidth &&
                SampleHolderOffset == c.SampleHolderOffset &&
                SampleHolderHoleLeftOffset == c.SampleHolderHoleLeftOffset &&
                SampleHolderHoleRightOffset == c.SampleHolderHoleRightOffset &&
                SampleHolderHoleTopOffset == c.SampleHolderHoleTopOffset &&
                SampleHolderHoleBottomOffset == c.SampleHolderHoleBottomOffset &&
                SampleHolderHoleCornerRadius == c.SampleHolderHoleCornerRadius;
        }
    }
}
