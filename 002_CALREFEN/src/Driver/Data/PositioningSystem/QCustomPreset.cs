namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    using CALREFEN.Math;

    /// <summary>
    /// Beta PositioningSystem custom preset, defined by a list of target positions.
    /// </summary>
    [Serializable]
    public class QCustomPreset : Preset
    {
        /// <summary>
        /// Constructor for <see cref="QCustomPreset"/>
        /// </summary>
        public QCustomPreset()
        {
            // Starts empty, so GetStartSide returns 0 until targets are added.
            this.TargetPositions = new ObservableCollection<QCustomPresetTargetPosition>();
        }

        #region Properties
        public ObservableCollection<QCustomPresetTargetPosition> TargetPositions { get; set; }

        /// <summary>
        /// <see cref="ConveyorSpeed"/>
        /// </summary>
        public Velocity ConveyorSpeed { get; set; }

        /// <summary>
        /// Gets or sets the measure area bottom margin.
        /// </summary>
        /// <value>
        /// The measure area bottom margin.
        /// </value>
        public Length MeasureAreaBottomMargin { get; set; }

        /// <summary>
        /// Gets or sets the measure area top margin.
        /// </summary>
        /// <value>
        /// The measure area top margin.
        /// </value>
        public Length MeasureAreaTopMargin { get; set; }

        /// <summary>
        /// Number of measurement points from the border of the edge of the glass to the first measurement point that has to be approached.
        /// </summary>
        public int NumberOfMeasurementPointsFromBorder;

        /// <summary>
        /// Number of measurement points from the center of the edge of the glass to the first measurement point that has to be approached.
        /// </summary>
        public int NumberOfMeasurementPointsFromCenter;

        #endregion

        /// <summary>
        /// Gets the conveyor speed
        /// </summary>
        /// <returns></returns>
        public override Velocity GetConveyorSpeed()
        {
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
            // Only the first target decides the side. Y is a fraction from 0 to 1.
            if (!this.TargetPositions.Any())
            {
                return 0;
            }

            // Example: Y 0.7 gives left (-1), Y 0.3 gives right (1), and Y 0.5 gives beam (0).
            if (this.TargetPositions.First().Location.Y > 0.6)
                return -1;

            if (this.TargetPositions.First().Location.Y < 0.4)
                return 1;

            return 0;
        }
    }
}
