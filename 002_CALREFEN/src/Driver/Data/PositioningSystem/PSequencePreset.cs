namespace CALREFEN.Driver.Data.PositioningSystem
{
    using CALREFEN.FrameworkTypes;
    using CALREFEN.Math;
    using System;

    /// <summary>
    /// Beta PositioningSystem classic preset is the preset for positioning to a fixed position
    /// where all measurementpoints are approached.
    /// </summary>
    [Serializable]
    public class PSequencePreset : Preset
    {
        #region Properties

        /// <summary>
        /// Speed of the conveyor.
        /// </summary>
        public Velocity ConveyorSpeed { get; set; }

        /// <summary>
        /// A public field, not a property.
        /// </summary>
        public int NumberOfMeasurementPoints;

        /// <summary>
        /// Gets or sets the measure area left margin.
        /// </summary>
        /// <value>
        /// The measure area left margin.
        /// </value>
        public Length MeasureAreaLeftMargin { get; set; }

        /// <summary>
        /// Gets or sets the measure area right margin.
        /// </summary>
        /// <value>
        /// The measure area right margin.
        /// </value>
        public Length MeasureAreaRightMargin { get; set; }

        #endregion


        /// <summary>
        /// Gets the conveyor speed
        /// </summary>
        /// <returns></returns>
        public override Velocity GetConveyorSpeed()
        {
            // Returns the configured speed unchanged.
            return this.ConveyorSpeed;
        }

        /// <summary>
        /// Gets the start side for the patterns of this preset.
        /// </summary>
        /// <returns>
        /// 0 = beam
        /// -1 = left
        /// 1 = right
        /// </returns>
        public override int GetStartSide()
        {
            // Always starts at the beam.
            return 0;
        }
    }
}
