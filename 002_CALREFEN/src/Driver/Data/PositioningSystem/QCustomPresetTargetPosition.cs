namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System;
    using CALREFEN.FrameworkTypes;
    using CALREFEN.Math;


    /// <summary>
    /// A single target point of the holes pattern in percent [%]
    /// on the membrane (cutting form) starting from the lower left corner (X = [0; 1], Y = [0; 1]).
    /// Optional write the <see cref="DigitalOutputChannelState" /> for this target.
    /// </summary>
    [Serializable]
    public class QCustomPresetTargetPosition
    {
        #region Properties

        /// <summary>
        /// The <see cref="Point"/> on which the digital output channels are set
        /// </summary>
        public Point Location { get; set; }

        /// <summary>
        /// The <see cref="DigitalInputChannelState"/> that must be present, defore positioing to the <see cref="Location"/>
        /// </summary>
        public DigitalInputChannelState WaitCondition{ get; set; }

        /// <summary>
        /// The <see cref="DigitalInputChannelState" /> of the Digtial Out Channel that should be set at the <see cref="Location" />
        /// </summary>
        public DigitalOutputChannelState WriteAfterMove { get; set; }

        /// <summary>
        /// Number of measurement points to board, will have an effect on accurecy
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
    }
}
