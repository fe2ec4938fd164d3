namespace CALREFEN.Driver.Data.PositioningSystem
{
    using System;

    /// <summary>
    /// Represents a container for all parameters describing the positioning system
    /// compartment geometry and motion properties.
    /// </summary>
    [Serializable]
    public class PCompartmentReference : CompartmentReference
    {
        #region Properties

        public double ConveyorWidthMm { get; set; }
        public double ConveyorOffsetMm { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Equal only to another PCompartmentReference with the same base data and exactly equal
        /// doubles.
        /// </summary>
        public override bool Equals(CompartmentReference r)
        {
			var c = r as PCompartmentReference;
			return c != null && base.Equals(r) && ConveyorWidthMm == c.ConveyorWidthMm && ConveyorOffsetMm == c.ConveyorOffsetMm;
        }

        #endregion
    }
}
