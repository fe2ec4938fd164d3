namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System;

    using Driver.Data.Positioning;

    using CALREFEN.Math;

    /// <summary>
    /// Beta PositioningSystem long scan preset is the preset for long scan mode.
    /// This preset is a bit differnt from the q presets as it does not depend on membrane siae,
    /// but on the actually measured membrane size.
    /// </summary>
    [Serializable]
    public class QLongitudinalPreset : Preset
    {

        #region Properties

        /// <summary>
        /// Velocity of conveyor
        /// </summary>
        public Velocity ConveyorSpeed { get; set; }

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

        /// <summary>
        /// Gets or sets the new traverse start position.
        /// </summary>
        /// <value>
        /// The new traverse start position.
        /// </value>
        public Length TraverseStartPosition { get; set; }

        /// <summary>
        /// Number of measurement points
        /// </summary>
        public int NumberOfMeasurementPoints;

        #endregion

        /// <summary>
        /// Gets the conveyor speed
        /// </summary>
        /// <returns></returns>
        public override Velocity GetConveyorSpeed()
        {
            // Returns the configured speed unchanged.
            return ConveyorSpeed;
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
            // Always starts at the beam. Pattern maps this preset to a length scan.
            return 0;
        }
    }
}
