namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System;
    using CALREFEN.Math;

    /// <summary>
    /// Beta PositioningSystem classic preset is the preset for positioning to a fixed position
    /// where all measurementpoints are approached.
    /// </summary>
    [Serializable]
    public class PClassicPreset : Preset
    {
        #region Properties
        /// <summary>
        /// Preset that keeps one fixed measurement position.
        /// </summary>
        public Velocity ConveyorSpeed { get; set; }

        public double MeasurementPointPosition { get; set; }

        #endregion

        /// <summary>
        /// Gets the conveyor speed
        /// </summary>
        /// <returns></returns>
        public override Velocity GetConveyorSpeed()
        {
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
